/*
 * The temp root folder path checked, and whether it exists or could be created.
 */
namespace EMS.Impl.Data
{
    public class TempRootFolderValidationResult
    {
        public string TempRootFolderPath { get; set; }
        public bool Successful { get; set; }
    }
}
