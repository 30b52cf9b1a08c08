/*
 * Turns EMS dictation exceptions into WCF faults for regional service clients. Each mapped
 * exception type becomes a DictationFault with its reason. A changed-on-server exception has its
 * own builder, which also passes the dictation, the source folder and the file lists. Every other
 * exception goes to BrokerErrorHelper.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using EMS.Impl.Exceptions;
using EMS.Impl.RegionalService.Faults;
using Zentevik.GALNENIA.SpeechExec;

namespace EMS.Impl.Helpers
{
    internal class RegionalErrorHelper
    {
        /// <summary>
        /// Lookup uses the exact runtime type, so a subclass of these exceptions falls through to
        /// BrokerErrorHelper. DictationChangedOnServerException is not listed, so it becomes a
        /// ChangedOnServer fault only through CreateDictationChangedOnServerFault.
        /// </summary>
        private static readonly Dictionary<Type, DictationFaultReason> DictationFaultReasons = new Dictionary<Type, DictationFaultReason>
        {
            [typeof(DictationDeletedOnServerException)] = DictationFaultReason.DeletedOnServer,
            [typeof(DictationFileAlreadyExistsException)] = DictationFaultReason.AlreadyExists,
            [typeof(DictationNotSupportedException)] = DictationFaultReason.NotSupported,
            [typeof(DictationFileNotFoundException)] = DictationFaultReason.FileNotFound,
            [typeof(DictationFileHashCheckFailedException)] = DictationFaultReason.HashCheckFailed,
            [typeof(FolderNotFoundException)] = DictationFaultReason.FolderNotFound,
        };

        public static FaultException CreateDictationChangedOnServerFault(Guid dictationId, Guid sourceFolderId, DictationChangedOnServerException ex)
        {
            Trace.LogEnter("RegionalErrorHelper", "CreateDictationChangedOnServerFault");

            var fault = new DictationFault
            {
                Reason = DictationFaultReason.ChangedOnServer,
                DictationId = dictationId,
                SourceFolderId = sourceFolderId,
                ChangedFiles = ex.ChangedFiles,
                UnchangedFiles = ex.UnchangedFiles
            };
            // The fault reason text is the exception's message.
            return new FaultException<DictationFault>(fault, new FaultReason(ex.Message));
        }

        /// <summary>
        /// A dictation exception becomes a DictationFault with its reason; any other exception is
        /// left to the broker's faults.
        /// </summary>
        public static FaultException CreateFaultForException(Exception ex)
        {
            Trace.LogEnter("RegionalErrorHelper", "CreateFaultForException");

            if (DictationFaultReasons.TryGetValue(ex.GetType(), out var reason))
            {
                // Only Reason is filled in; the dictation and file fields stay at their defaults.
                return new FaultException<DictationFault>(new DictationFault { Reason = reason }, new FaultReason(ex.Message));
            }

            return BrokerErrorHelper.CreateFaultForException(ex);
        }
    }
}
