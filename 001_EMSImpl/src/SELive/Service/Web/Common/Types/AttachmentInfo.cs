/*
 * GetAttachmentInfo's answer: the attachment's file name and size, plus the FileTransferToken for
 * its transfer.
 */
using System.Runtime.Serialization;

namespace SELive.Service.Web.Common.Types
{
    [DataContract]
    public class AttachmentInfo
    {
        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public long FileSize { get; set; }

        [DataMember]
        public FileTransferToken FileTransferToken { get; set; }
    }
}
