using System;
using System.IO;
using System.Linq;

namespace Zentevik.GALNENIA.SpeechExec.Internal
{
    public static class OSFriendlyNameHelper
    {
        /// <summary>
        /// The operating system's product name: the PRETTY_NAME of /etc/os-release where there is
        /// one, else the platform's version string.
        /// </summary>
        public static string FriendlyName
        {
            get
            {
                const string osRelease = "/etc/os-release";
                var prettyName = File.Exists(osRelease)
                    ? File.ReadAllLines(osRelease).FirstOrDefault(l => l.StartsWith("PRETTY_NAME="))
                    : null;
                return prettyName?.Substring("PRETTY_NAME=".Length).Trim('"') ?? Environment.OSVersion.VersionString;
            }
        }
    }
}
