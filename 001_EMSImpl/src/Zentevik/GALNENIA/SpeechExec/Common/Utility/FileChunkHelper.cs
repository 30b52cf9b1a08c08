using System.IO;
using System.Security.Cryptography;

namespace Zentevik.GALNENIA.SpeechExec.Common.Utility
{
    /// <summary>
    /// The storage account keeps each uploaded block encrypted with ProtectedData.
    /// </summary>
    public static class FileChunkHelper
    {
        public static void SaveEncryptedChunk(string transferId, string blockId, byte[] content)
        {
            File.WriteAllBytes(new DictationFileNameHelper().GetDictationBlockFilePath(transferId, blockId), ProtectedData.Protect(content, null, DataProtectionScope.CurrentUser));
        }

        /// <summary>
        /// Writes the blocks, decrypted, in the block list's order into one file.
        /// </summary>
        public static void MergeDictationChunksAndDecrypt(string transferId, string[] blockIds, string targetFilePath)
        {
            var names = new DictationFileNameHelper();
            using (var target = File.Create(targetFilePath))
            {
                foreach (var blockId in blockIds)
                {
                    var content = ProtectedData.Unprotect(File.ReadAllBytes(names.GetDictationBlockFilePath(transferId, blockId)), null, DataProtectionScope.CurrentUser);
                    target.Write(content, 0, content.Length);
                }
            }
        }
    }
}
