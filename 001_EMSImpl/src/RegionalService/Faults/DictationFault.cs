using System;
using System.Runtime.Serialization;
using SELive.Service.Web.Common.Types;

namespace EMS.Impl.RegionalService.Faults
{
    /// <summary>
    /// A dictation could not be handled; Reason tells the case apart. A dictation changed on the
    /// server also names the dictation and its files.
    /// </summary>
    [DataContract]
    public class DictationFault
    {
        [DataMember]
        public DictationFaultReason Reason { get; set; }

        [DataMember]
        public Guid DictationId { get; set; }

        [DataMember]
        public Guid SourceFolderId { get; set; }

        [DataMember]
        public WebDriveFileInfoWithHash[] ChangedFiles { get; set; }

        [DataMember]
        public WebDriveFileInfoWithHash[] UnchangedFiles { get; set; }
    }
}
