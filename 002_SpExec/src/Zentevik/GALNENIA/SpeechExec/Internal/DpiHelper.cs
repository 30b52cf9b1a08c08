namespace Zentevik.GALNENIA.SpeechExec.Internal
{
    public static class DpiHelper
    {
        /// <summary>
        /// The display's scale factor (1.0 = 100%). A server process has no display of its own,
        /// so it always works at 100%.
        /// </summary>
        public static double GetScaleFactor(bool perMonitor)
        {
            return 1.0;
        }
    }
}
