/*
 * Fault for failed authentication that tells which check failed; built without an argument, it
 * reports the general AuthenticationFailed case.
 */
using System.Runtime.Serialization;

namespace SELive.SELiveBroker.Service.Faults
{
    [DataContract]
    public class AuthenticationFault
    {
        public AuthenticationFault() : this(AuthenticationErrors.AuthenticationFailed)
        {
        }

        public AuthenticationFault(AuthenticationErrors error)
        {
            Error = error;
        }

        [DataMember]
        public AuthenticationErrors Error { get; set; }
    }
}
