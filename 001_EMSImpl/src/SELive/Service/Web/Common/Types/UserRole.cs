/*
 * The role GetUserSettings is asked about; serialized by member name.
 */
using System.Runtime.Serialization;

namespace SELive.Service.Web.Common.Types
{
    [DataContract]
    public enum UserRole
    {
        [EnumMember]
        Author,
        [EnumMember]
        Transcriptionist,
    }
}
