/*
 * The user's folders, as GetUserSettings returns them inside UserSettingsContext.
 */
using System.Runtime.Serialization;

namespace SELive.Service.Web.Common.Types
{
    [DataContract]
    public class FolderConfiguration
    {
        [DataMember]
        public WebDriveFolder[] Folders { get; set; }
    }
}
