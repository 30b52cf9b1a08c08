/*
 * The states a properties file's State element may name, matched ignoring case.
 */
namespace Zentevik.GALNENIA.SpeechExec.DictController
{
    public enum enDictationState
    {
        Finished,
        Done,
        Failed,
    }
}
