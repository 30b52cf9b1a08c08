/*
 * Deletes folders, with their contents, on one background thread that takes paths from a shared
 * queue, so AddToQueue callers do not wait for the deletion.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;

namespace Zentevik.GALNENIA.SpeechExec.Common.Utility
{
    /// <summary>
    /// Removes queued temp folders on a background thread.
    /// </summary>
    public static class BackgroundPurgeHelper
    {
        private static readonly BlockingCollection<string> Queue = new BlockingCollection<string>();

        static BackgroundPurgeHelper()
        {
            // The static constructor runs before the first AddToQueue; as a background thread, it
            // does not keep the process alive, and queued paths still waiting at exit stay.
            new Thread(Purge) { IsBackground = true, Name = "BackgroundPurge" }.Start();
        }

        public static void AddToQueue(string folderPath)
        {
            Queue.Add(folderPath);
        }

        private static void Purge()
        {
            // Blocks while the queue is empty; the loop ends only if the queue is completed.
            foreach (var folderPath in Queue.GetConsumingEnumerable())
            {
                try
                {
                    if (Directory.Exists(folderPath))
                    {
                        Directory.Delete(folderPath, true);
                    }
                }
                catch (Exception ex)
                {
                    // A failing folder is logged and skipped, and later paths still get purged.
                    Trace.LogError(ex);
                }
            }
        }
    }
}
