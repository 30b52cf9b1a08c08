/*
 * A file by name, MD5 hash and Hierarchy (its subfolder under the dictation folder);
 * DictationController compares names ignoring case and hashes byte by byte.
 */
using System.Runtime.Serialization;

namespace SELive.Service.Web.Common.Types
{
    [DataContract]
    public class WebDriveFileInfoWithHash
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public byte[] Hash { get; set; }

        [DataMember]
        public string Hierarchy { get; set; }
    }
}
