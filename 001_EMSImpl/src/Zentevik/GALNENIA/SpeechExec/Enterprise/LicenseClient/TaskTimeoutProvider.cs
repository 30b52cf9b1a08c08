using System;

namespace Zentevik.GALNENIA.SpeechExec.Enterprise.LicenseClient
{
    /// <summary>
    /// How long a request to the license server may take.
    /// </summary>
    public class TaskTimeoutProvider
    {
        public TimeSpan Timeout => TimeSpan.FromSeconds(10);
    }
}
