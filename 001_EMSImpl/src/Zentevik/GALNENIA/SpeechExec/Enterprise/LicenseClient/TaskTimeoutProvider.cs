using System;
using System.Configuration;

namespace Zentevik.GALNENIA.SpeechExec.Enterprise.LicenseClient
{
    /// <summary>
    /// How long a license request may take: the LicenseServerTimeoutSeconds setting, else 10 seconds.
    /// </summary>
    public class TaskTimeoutProvider
    {
        public TimeSpan Timeout => TimeSpan.FromSeconds(int.TryParse(ConfigurationManager.AppSettings["LicenseServerTimeoutSeconds"], out var seconds) ? seconds : 10);
    }
}
