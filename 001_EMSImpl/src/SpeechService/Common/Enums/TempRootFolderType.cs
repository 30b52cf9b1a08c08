namespace SpeechService.Common.Enums
{
    /// <summary>
    /// Where the EMS keeps its temporary files: under the system's temp folder, or in the folder
    /// that the CustomTempRootFolderPath setting names.
    /// </summary>
    public enum TempRootFolderType
    {
        SystemTemp,
        Custom,
    }
}
