/*
 * A folder in the user's configuration: its ID, its FolderType and whether the user owns it.
 */
using System;
using System.Runtime.Serialization;

namespace SELive.Service.Web.Common.Types
{
    [DataContract]
    public class WebDriveFolder
    {
        [DataMember]
        public Guid FolderId { get; set; }

        [DataMember]
        public FolderType FolderType { get; set; }

        [DataMember]
        public bool IsOwnedByMe { get; set; }
    }
}
