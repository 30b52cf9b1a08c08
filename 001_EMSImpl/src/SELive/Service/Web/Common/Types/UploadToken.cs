/*
 * Names a transfer by its TransferId; the token-carrying upload statuses hold one.
 */
using System.Runtime.Serialization;

namespace SELive.Service.Web.Common.Types
{
    [DataContract]
    public class UploadToken
    {
        [DataMember]
        public string TransferId { get; set; }
    }
}
