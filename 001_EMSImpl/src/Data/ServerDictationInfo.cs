using EMS.Impl.CacheManagement;
using SELive.Service.Web.Common.Types;

namespace EMS.Impl.Data
{
    /// <summary>
    /// A dictation as the server has it: its cache item (null for a new dictation) and its files.
    /// </summary>
    public class ServerDictationInfo
    {
        public DictationCacheItem CacheItem { get; set; }
        public WebDriveFileInfoWithHash[] Files { get; set; }
    }
}
