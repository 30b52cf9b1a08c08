/*
 * Reasons a DictationFault gives for a dictation it could not handle. Each EnumMember travels by
 * its name, so renaming one changes the wire format.
 */
using System.Runtime.Serialization;

namespace EMS.Impl.RegionalService.Faults
{
    [DataContract]
    public enum DictationFaultReason
    {
        [EnumMember]
        ChangedOnServer,
        [EnumMember]
        DeletedOnServer,
        [EnumMember]
        AlreadyExists,
        [EnumMember]
        NotSupported,
        [EnumMember]
        FileNotFound,
        [EnumMember]
        HashCheckFailed,
        [EnumMember]
        FolderNotFound,
    }
}
