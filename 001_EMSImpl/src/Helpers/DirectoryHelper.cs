/*
 * Static wrappers over System.IO file and directory calls. It also has a delete that retries while
 * the file is in use, and a check whether a file can be opened for reading under a given sharing
 * mode.
 */
using System.IO;
using System.Linq;
using System.Threading;
using Zentevik.GALNENIA.SpeechExec.Common.Enums;

namespace EMS.Impl.Helpers
{
    public class DirectoryHelper
    {
        public static bool directoryExists(string path) => Directory.Exists(path);

        public static void createDirectory(string path) => Directory.CreateDirectory(path);

        public static void createFile(string path) => File.Create(path).Dispose();

        public static void copyFile(string sourcePath, string targetPath) => File.Copy(sourcePath, targetPath, true);

        public static void moveFile(string sourcePath, string targetPath) => File.Move(sourcePath, targetPath);

        /// <summary>
        /// Deletes the file, trying again after delayMilliseconds while it is in use, up to retries times.
        /// </summary>
        public static void deleteFile(string path, int retries, int delayMilliseconds)
        {
            // With retries 2, up to three deletes are tried, with a sleep after each of the first
            // two IOExceptions; the third IOException propagates, and other exceptions propagate
            // at once.
            for (var attempt = 0; ; attempt++)
            {
                try
                {
                    File.Delete(path);
                    return;
                }
                catch (IOException) when (attempt < retries)
                {
                    Thread.Sleep(delayMilliseconds);
                }
            }
        }

        public static bool CommonFastFileExists(string path, FileExistsCheckMethod fileExistsCheckMethod)
        {
            var folder = Path.GetDirectoryName(path);
            // Lists the folder with the file name as the search pattern rather than checking the
            // file directly; a missing folder gives false.
            return Directory.Exists(folder) && Directory.EnumerateFiles(folder, Path.GetFileName(path)).Any();
        }

        /// <summary>
        /// Whether the file can be opened for reading while others hold it with the given sharing.
        /// </summary>
        public bool IsFileAccessible(string path, FileShare fileShare)
        {
            try
            {
                // The handle is closed at once; a missing file, a sharing conflict and denied
                // access all give false.
                using (File.Open(path, FileMode.Open, FileAccess.Read, fileShare))
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
