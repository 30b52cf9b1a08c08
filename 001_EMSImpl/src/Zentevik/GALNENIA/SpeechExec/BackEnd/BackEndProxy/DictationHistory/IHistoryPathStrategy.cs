namespace Zentevik.GALNENIA.SpeechExec.BackEnd.BackEndProxy.DictationHistory
{
    /// <summary>
    /// Where the dictation history files are kept.
    /// </summary>
    public interface IHistoryPathStrategy
    {
        string HistoryFilesPath { get; }
    }
}
