/*
 * A client file's upload state. OriginalFile may be null; CheckOriginalFilesMatching compares only
 * the non-null originals with the server's files.
 */
using System.Runtime.Serialization;

namespace SELive.Service.Web.Common.Types
{
    [DataContract]
    public class WebDriveFileClientStatusForUpload
    {
        [DataMember]
        public WebDriveFileInfoWithHash OriginalFile { get; set; }

        [DataMember]
        public WebDriveFileInfoWithHash CurrentFile { get; set; }
    }
}
