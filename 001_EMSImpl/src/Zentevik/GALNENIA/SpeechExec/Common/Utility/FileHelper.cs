/*
 * File helpers: a text write that retries on IOException, and an MD5 hash of a file's content.
 */
using System.IO;
using System.Security.Cryptography;
using System.Threading;

namespace Zentevik.GALNENIA.SpeechExec.Common.Utility
{
    public static class FileHelper
    {
        private const int Retries = 20;
        private const int RetryDelayMilliseconds = 50;

        public static void WriteAllTextWithRetry(string path, string contents)
        {
            // Attempts 0 to 19 catch IOException and sleep 50 ms, so there are up to 21 writes and
            // about one second of waiting; the 21st failure, or any other exception, reaches the
            // caller.
            for (var attempt = 0; ; attempt++)
            {
                try
                {
                    File.WriteAllText(path, contents);
                    return;
                }
                catch (IOException) when (attempt < Retries)
                {
                    Thread.Sleep(RetryDelayMilliseconds);
                }
            }
        }

        /// <summary>
        /// The file's MD5 hash, as the clients compute it.
        /// </summary>
        public static byte[] ComputeHash(string path)
        {
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(path))
            {
                return md5.ComputeHash(stream);
            }
        }
    }
}
