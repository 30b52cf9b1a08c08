namespace Zentevik.GALNENIA.SpeechExec.Common.Enums
{
    public enum FileExistsCheckMethod
    {
        /// <summary>
        /// Lists the folder instead of asking for the file, so no cached answer is used.
        /// </summary>
        FileEnumeration,
    }
}
