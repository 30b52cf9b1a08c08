/*
 * Returned by GetBlobReferenceForUpload and held in AttachmentInfo; beside the TransferId it names
 * a StorageAccount, a BlobReference and an AccessSignature.
 */
using System.Runtime.Serialization;

namespace SELive.Service.Web.Common.Types
{
    [DataContract]
    public class FileTransferToken
    {
        [DataMember]
        public string TransferId { get; set; }

        [DataMember]
        public string AccessSignature { get; set; }

        [DataMember]
        public string StorageAccount { get; set; }

        [DataMember]
        public string BlobReference { get; set; }
    }
}
