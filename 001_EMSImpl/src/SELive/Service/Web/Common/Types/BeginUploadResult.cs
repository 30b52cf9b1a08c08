/*
 * An entry of BeginUploadDictation's answer, pairing a file Name with an UploadToken.
 */
using System.Runtime.Serialization;

namespace SELive.Service.Web.Common.Types
{
    [DataContract]
    public class BeginUploadResult
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public UploadToken UploadToken { get; set; }
    }
}
