/*
 * Adds an UploadToken; DetermineAllChangedFiles counts any status with a token as changed.
 */
using System.Runtime.Serialization;

namespace SELive.Service.Web.Common.Types
{
    [DataContract]
    public class WebDriveFileClientStatusForUploadWithToken : WebDriveFileClientStatusForUpload
    {
        [DataMember]
        public UploadToken UploadToken { get; set; }
    }
}
