/*
 * Sorts folder path strings in descending order by negating the result of string.Compare.
 */
using System.Collections.Generic;

namespace EMS.Impl.CacheManagement
{
    public class FolderPathReversedComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            return -string.Compare(x, y);
        }
    }
}
