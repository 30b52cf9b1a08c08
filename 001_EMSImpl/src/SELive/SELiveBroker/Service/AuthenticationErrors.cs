/*
 * Why authentication failed, sent in AuthenticationFault.Error; members go on the wire by name.
 */
using System.Runtime.Serialization;

namespace SELive.SELiveBroker.Service
{
    [DataContract]
    public enum AuthenticationErrors
    {
        [EnumMember]
        AuthenticationFailed,
        [EnumMember]
        EMSLicenseAuthenticationFailed,
    }
}
