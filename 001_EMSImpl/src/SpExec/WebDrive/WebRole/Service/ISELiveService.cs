/*
 * WCF contract for the mobile service. Uploading uses two operations: BeginUploadDictation takes
 * each file's original and current state and answers with names and upload tokens.
 * EndUploadDictation takes statuses carrying tokens, the source and target folders, and the files
 * to delete. Every operation may fault with AuthenticationFault, NoSuitableServiceFoundFault or
 * UnexpectedFault; only the three that work on one dictation add DictationFault.
 */
using System;
using System.ServiceModel;
using EMS.Impl.RegionalService.Faults;
using SELive.SELiveBroker.Service.Faults;
using SELive.Service.Web.Common.Types;

namespace SpExec.WebDrive.WebRole.Service
{
    /// <summary>
    /// The mobile clients' service: dictation uploads, their state and attachments, and the
    /// user's settings.
    /// </summary>
    [ServiceContract]
    public interface ISELiveService
    {
        [OperationContract]
        [FaultContract(typeof(DictationFault))]
        [FaultContract(typeof(AuthenticationFault))]
        [FaultContract(typeof(NoSuitableServiceFoundFault))]
        [FaultContract(typeof(UnexpectedFault))]
        BeginUploadResult[] BeginUploadDictation(Guid dictationId, Guid sourceFolderId, WebDriveFileClientStatusForUpload[] dictationFileStatus);

        /// <summary>
        /// Source and target folder are passed separately, so they can differ; filesToDelete uses
        /// the same token-carrying status type as the uploaded files.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(DictationFault))]
        [FaultContract(typeof(AuthenticationFault))]
        [FaultContract(typeof(NoSuitableServiceFoundFault))]
        [FaultContract(typeof(UnexpectedFault))]
        void EndUploadDictation(Guid dictationId, Guid sourceFolderId, Guid targetFolderId, WebDriveFileClientStatusForUploadWithToken[] dictationFileStatus, WebDriveFileClientStatusForUploadWithToken[] filesToDelete);

        /// <summary>
        /// transferId travels as a string, but DictationFileNameHelper builds a transfer's paths by
        /// parsing it as a Guid.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AuthenticationFault))]
        [FaultContract(typeof(NoSuitableServiceFoundFault))]
        [FaultContract(typeof(UnexpectedFault))]
        FileTransferToken GetBlobReferenceForUpload(Guid folderId, string transferId);

        [OperationContract]
        [FaultContract(typeof(AuthenticationFault))]
        [FaultContract(typeof(NoSuitableServiceFoundFault))]
        [FaultContract(typeof(UnexpectedFault))]
        TranscriptionServiceAccountSettingsContext GetTranscriptionServiceAccountSettings();

        [OperationContract]
        [FaultContract(typeof(AuthenticationFault))]
        [FaultContract(typeof(NoSuitableServiceFoundFault))]
        [FaultContract(typeof(UnexpectedFault))]
        NdevSrSettingsContext GetNdevSrSettings();

        [OperationContract]
        [FaultContract(typeof(AuthenticationFault))]
        [FaultContract(typeof(NoSuitableServiceFoundFault))]
        [FaultContract(typeof(UnexpectedFault))]
        UserSettingsContext GetUserSettings(string userEmail, UserRole userRole);

        /// <summary>
        /// Takes several IDs in one call; each DictationInfo carries its own ID, so answers can be
        /// matched by ID.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AuthenticationFault))]
        [FaultContract(typeof(NoSuitableServiceFoundFault))]
        [FaultContract(typeof(UnexpectedFault))]
        DictationsContext GetDictationsInfo(Guid[] dictationIds);

        [OperationContract]
        [FaultContract(typeof(DictationFault))]
        [FaultContract(typeof(AuthenticationFault))]
        [FaultContract(typeof(NoSuitableServiceFoundFault))]
        [FaultContract(typeof(UnexpectedFault))]
        AttachmentInfo GetAttachmentInfo(Guid dictationId);
    }
}
