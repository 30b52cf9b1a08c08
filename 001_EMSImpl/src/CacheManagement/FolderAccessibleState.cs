/*
 * Folder accessibility states; ReadyForDisplay is the single declared value.
 */
namespace EMS.Impl.CacheManagement
{
    public enum FolderAccessibleState
    {
        ReadyForDisplay,
    }
}
