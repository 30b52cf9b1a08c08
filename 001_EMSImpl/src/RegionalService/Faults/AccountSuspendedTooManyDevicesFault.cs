/*
 * Data contract for a fault about an account suspended for too many devices, carrying the account
 * ID and an expiration interval.
 */
using System;
using System.Runtime.Serialization;

namespace EMS.Impl.RegionalService.Faults
{
    [DataContract]
    public class AccountSuspendedTooManyDevicesFault
    {
        [DataMember]
        public int AccountID { get; set; }

        [DataMember]
        public TimeSpan ExpirationInterval { get; set; }
    }
}
