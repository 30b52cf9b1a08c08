/*
 * GetUserSettings' answer, holding only the user's FolderConfiguration.
 */
using System.Runtime.Serialization;

namespace SELive.Service.Web.Common.Types
{
    [DataContract]
    public class UserSettingsContext
    {
        [DataMember]
        public FolderConfiguration FolderConfiguration { get; set; }
    }
}
