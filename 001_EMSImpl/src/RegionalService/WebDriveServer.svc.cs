/*
 * Implements a WCF service through which a client uploads dictation files in chunks and reads
 * speech settings, dictation states and attachments. Every operation builds a Defender and
 * authenticates the user; the two upload calls also check the connected device, and failures are
 * logged and turned into faults by RegionalErrorHelper. An upload takes two calls:
 * BeginUploadDictation validates the client's view against the server cache and hands out a
 * transfer ID and chunk folder per changed file, then EndUploadDictation merges and hash-checks
 * the chunks, replaces the server files, updates the cache and queues the temporary folders for
 * purging. CombineWithinFolder keeps client-supplied file names inside the target folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Xml;
using EMS.Impl.CacheManagement;
using EMS.Impl.Helpers;
using Zentevik.GALNENIA.SpeechExec;
using Zentevik.GALNENIA.SpeechExec.Common.Utility;
using SELive.Service.Web.Common.Types;
using SpExec.WebDrive.WebRole.Service;
using EMS.Impl.Controllers;
using EMS.Impl.Data;
using EMS.Impl.Exceptions;
using Enterprise.ServiceCommon.Data;
using Zentevik.GALNENIA.SpeechExec.DictController;

namespace EMS.Impl.RegionalService
{
    /// <summary>
    /// AddressFilterMode.Any makes WCF accept messages whatever To address they carry, not only
    /// those matching the endpoint address.
    /// </summary>
    [ServiceBehavior(AddressFilterMode = AddressFilterMode.Any)]
    public class WebDriveServer : ISELiveService
    {
        /// <summary>
        /// First upload phase. Only files that are new or whose hash changed get a result, so the
        /// client sends chunks only for those, each under its own fresh transfer ID.
        /// </summary>
        public BeginUploadResult[] BeginUploadDictation(Guid dictationId, Guid sourceFolderId, WebDriveFileClientStatusForUpload[] dictationFileStatus)
        {
            Trace.LogEnter("WebDriveServer", "BeginUploadDictation", "dictationId: {0}", dictationId);

            try
            {
                var defender = new Defender();

                defender.AuthenticateUser();
                // Authentication and the device check both run before any validation or file
                // system work.
                defender.CheckValidityOfConnectedDevice();

                var dfnh = new DictationFileNameHelper();
                if (dictationFileStatus.Length == 1
                    && dictationFileStatus[0].OriginalFile == null
                    && dictationFileStatus[0].CurrentFile != null
                    && dfnh.IsProperlyNamedXmlFile(dictationFileStatus[0].CurrentFile.Name))
                {
                    //only a new dictation properties file was provided to be uploaded
                    throw new DictationNotSupportedException("New dictation cannot be created by the dictation property file only.");
                }

                // Validation runs against the finished folder; a mismatch between the client's
                // originals and the server files throws DictationChangedOnServerException, which
                // the first catch turns into a dedicated fault.
                ValidateDictation(dictationId, defender.FinishedFolderPath, dictationFileStatus);

                var beginUploadResults = dictationFileStatus
                    .Where(clientFile => clientFile.OriginalFile == null || !clientFile.OriginalFile.Hash.SequenceEqual(clientFile.CurrentFile.Hash))
                    .Select(clientFile => new BeginUploadResult { Name = clientFile.CurrentFile.Name, UploadToken = new UploadToken { TransferId = Guid.NewGuid().ToString() } })
                    .ToArray();

                foreach (BeginUploadResult beginUploadResult in beginUploadResults)
                {
                    var dictationChunkFolderPath = dfnh.GetDictationChunkFileDir(beginUploadResult.UploadToken.TransferId);
                    // The chunk folder is created before returning so that chunk writes for this
                    // transfer ID land in an existing directory.
                    if (!DirectoryHelper.directoryExists(dictationChunkFolderPath))
                    {
                        DirectoryHelper.createDirectory(dictationChunkFolderPath);
                    }
                }

                return beginUploadResults;
            }
            catch (DictationChangedOnServerException ex)
            {
                Trace.LogError(ex);
                throw RegionalErrorHelper.CreateDictationChangedOnServerFault(dictationId, sourceFolderId, ex);
            }
            catch (Exception ex)
            {
                Trace.LogError(ex);
                throw RegionalErrorHelper.CreateFaultForException(ex);
            }
        }

        /// <summary>
        /// Second upload phase. It revalidates against the server, applies the changed files in
        /// sorted order, refreshes the properties, cache and speech upload queue, marks each
        /// transfer as done and finally deletes the files the client asked to remove.
        /// </summary>
        public void EndUploadDictation(Guid dictationId, Guid sourceFolderId, Guid targetFolderId, WebDriveFileClientStatusForUploadWithToken[] dictationFileStatus, WebDriveFileClientStatusForUploadWithToken[] filesToDelete)
        {
            Trace.LogEnter("WebDriveServer", "EndUploadDictation", "dictationId: {0}", dictationId);
            try
            {
                var defender = new Defender();

                defender.AuthenticateUser();
                defender.CheckValidityOfConnectedDevice();

                var finishedFolderPath = defender.FinishedFolderPath;
                var serverDictInfo = ValidateDictation(dictationId, finishedFolderPath, dictationFileStatus);
                // DetermineAllChangedFiles compares the client statuses with the server's files;
                // only the files it returns are merged and moved.
                var changedClientFiles = DictationController.I.DetermineAllChangedFiles(dictationFileStatus, serverDictInfo.Files);

                var dfnh = new DictationFileNameHelper();
                // The sorted order sets the order in which files are moved and which file comes
                // first; that first file's name is later used to build the path passed to
                // GetDictationProperty.
                changedClientFiles = dfnh.SortEndUploadFiles(changedClientFiles.ToList());
                try
                {
                    foreach (var changedClientFile in changedClientFiles)
                    {
                        EndUploadFile(changedClientFile, serverDictInfo, finishedFolderPath);
                    }

                    // First throws when no file changed; the finally block still runs before the
                    // outer catch turns the exception into a fault.
                    var audioFile = changedClientFiles.First().CurrentFile;
                    var dictationPropertiesPath = CombineWithinFolder(finishedFolderPath, audioFile.Name);
                    var dictationProperties = DictationController.I.GetDictationProperty(dictationPropertiesPath);

                    // The cache is updated only after every changed file has been moved, so it
                    // reflects the final files.
                    DictationCacheManager.I.AddOrUpdateDictationCacheItem(dictationId, finishedFolderPath, dictationProperties);

                    SpeechServiceController.I.SendDictationToUploadQueueIfNeeded(dictationId, dictationProperties, defender.UserName, defender.Password, dictationPropertiesPath, audioFile.Hash);

                    // Failures in this block are logged and swallowed, so an error while recording
                    // the download information does not fail an upload whose files are already in
                    // place.
                    try
                    {
                        //The update of the dictation properties object causes the update of the properties file as well
                        if (Zentevik.GALNENIA.SpeechExec.BackEnd.BackEndProxy.BackEndHelper.I.AddDpmDownloadedDictationInformation(dictationProperties, Path.GetFileNameWithoutExtension(dictationPropertiesPath)))
                        {
                            dictationProperties.SaveDictationProperties();
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.LogError(ex);
                    }

                    //set the final done flags
                    foreach (var changedClientFile in changedClientFiles)
                    {
                        // Flags are written only after all moves and the cache update succeeded;
                        // an exception earlier in the try block skips them.
                        DirectoryHelper.createFile(Path.Combine(dfnh.GetDictationChunkFileDir(changedClientFile.UploadToken.TransferId), ".done"));
                    }

                    //delete files
                    foreach (var clientFile in filesToDelete)
                    {
                        // Deletion comes last, after the changed files are in place, and each name
                        // passes through CombineWithinFolder so it cannot point outside the
                        // finished folder.
                        DirectoryHelper.deleteFile(CombineWithinFolder(finishedFolderPath, clientFile.OriginalFile.Name), 20, 50);
                    }
                }
                finally
                {
                    //whatever happens in the meantime the temporary files should be removed as soon as possible
                    CleanupTemp(changedClientFiles);
                }
            }
            catch (DictationChangedOnServerException ex)
            {
                Trace.LogError(ex);
                throw RegionalErrorHelper.CreateDictationChangedOnServerFault(dictationId, sourceFolderId, ex);
            }
            catch (Exception ex)
            {
                Trace.LogError(ex);
                throw RegionalErrorHelper.CreateFaultForException(ex);
            }
        }

        /// <summary>
        /// Only authenticates the user, without the device check that the upload calls perform. The
        /// returned token echoes the transfer ID, builds the access signature from it and takes the
        /// storage base URL from configuration.
        /// </summary>
        public FileTransferToken GetBlobReferenceForUpload(Guid folderId, string transferId)
        {
            Trace.LogEnter("WebDriveServer", "GetBlobReferenceForUpload", "transferId: {0}", transferId);

            try
            {
                var defender = new Defender();

                defender.AuthenticateUser();

                string storageAccount = ConfigurationHelper.GetBaseURL(EMSUrlType.StorageAccount);

                return new FileTransferToken
                {
                    TransferId = transferId,
                    AccessSignature = "?accessSignature=" + transferId,
                    StorageAccount = storageAccount
                };
            }
            catch (Exception ex)
            {
                Trace.LogError(ex);
                throw RegionalErrorHelper.CreateFaultForException(ex);
            }
        }

        /// <summary>
        /// When the speech service is disabled for the user, both transcription flags are reported
        /// as false, whatever the per-feature settings say.
        /// </summary>
        public TranscriptionServiceAccountSettingsContext GetTranscriptionServiceAccountSettings()
        {
            Trace.LogEnter("WebDriveServer", "GetTranscriptionServiceAccountSettings");

            try
            {
                var defender = new Defender();

                defender.AuthenticateUser();

                SpeechServiceSettings speechServiceSettings = SpeechServiceController.I.GetSpeechServiceSettings(defender.UserName);

                if (speechServiceSettings.IsSpeechServiceEnabled)
                {
                    return new TranscriptionServiceAccountSettingsContext
                    {
                        IsTranscriptionServiceEnabled = speechServiceSettings.IsTSEnabled,
                        IsMultiSpeakerTranscriptionEnabled = speechServiceSettings.IsMultiSpeakerTSEnabled,
                    };
                }

                return new TranscriptionServiceAccountSettingsContext
                {
                    IsTranscriptionServiceEnabled = false,
                    IsMultiSpeakerTranscriptionEnabled = false,
                };
            }
            catch (Exception ex)
            {
                Trace.LogError(ex);
                throw RegionalErrorHelper.CreateFaultForException(ex);
            }
        }

        public NdevSrSettingsContext GetNdevSrSettings()
        {
            Trace.LogEnter("WebDriveServer", "GetNdevSrSettings");

            try
            {
                var defender = new Defender();

                defender.AuthenticateUser();

                SpeechServiceSettings speechServiceSettings = SpeechServiceController.I.GetSpeechServiceSettings(defender.UserName);

                if (speechServiceSettings.IsSpeechServiceEnabled)
                {
                    // Codes are joined with semicolons, so the codes en-US and de-DE become
                    // "en-US;de-DE"; the same string fills both the preferred and the supported
                    // field.
                    var codesString = string.Join(";", speechServiceSettings.AllowedSRLanguageCodes);
                    return new NdevSrSettingsContext
                    {
                        IsNdevSrEnabled = speechServiceSettings.IsSREnabled,
                        PreferredNdevLanguageCodes = codesString,
                        SupportedNdevLanguageCodes = codesString
                    };
                }

                // necessary for backwards-compatibility
                return new NdevSrSettingsContext
                {
                    IsNdevSrEnabled = false,
                    PreferredNdevLanguageCodes = "",
                    SupportedNdevLanguageCodes = "",
                };
            }
            catch (Exception ex)
            {
                Trace.LogError(ex);
                throw RegionalErrorHelper.CreateFaultForException(ex);
            }
        }

        /// <summary>
        /// userEmail and userRole are only logged. The reply holds one Finished folder owned by the
        /// caller, with a new random ID on every call.
        /// </summary>
        public UserSettingsContext GetUserSettings(string userEmail, UserRole userRole)
        {
            Trace.LogEnter("WebDriveServer", "GetUserSettings", "userEmail: {0}, userRole: {1}", userEmail, userRole);

            try
            {
                var defender = new Defender();

                defender.AuthenticateUser();

                var userSettingsContext = new UserSettingsContext();

                userSettingsContext.FolderConfiguration = new FolderConfiguration
                {
                    Folders = new[] { new WebDriveFolder { FolderId = Guid.NewGuid(), FolderType = FolderType.Finished, IsOwnedByMe = true } },
                };

                return userSettingsContext;
            }
            catch (Exception ex)
            {
                Trace.LogError(ex);
                throw RegionalErrorHelper.CreateFaultForException(ex);
            }
        }

        public DictationsContext GetDictationsInfo(Guid[] dictationIds)
        {
            Trace.LogEnter("WebDriveServer", "GetDictationsInfo");

            try
            {
                var defender = new Defender();

                defender.AuthenticateUser();

                var finishedFolderPath = defender.FinishedFolderPath;
                var archiveFolderPath = defender.ArchiveFolderPath;

                // The finished folder is queued for caching only when no cache exists for it yet,
                // whereas the archive folder job is started on every call.
                if (!DictationCacheManager.I.IsCacheExistsForFolder(finishedFolderPath))
                {
                    DictationCacheManager.I.StartAddDictationsToCache(false, finishedFolderPath);
                }

                // this will start a background non-blocking cache job
                DictationCacheManager.I.StartAddDictationsToCache(false, archiveFolderPath);

                //these dictations could be in finished or archive at this point. The client doesn't care.
                var dictationInfos = DictationCacheManager.I.GetAllCacheItems(dictationIds, archiveFolderPath, finishedFolderPath)
                                                .Select(dictCacheItem => new DictationInfo
                                                {
                                                    ID = dictCacheItem.DictationID,
                                                    HasAttachment = dictCacheItem.HasAttachment,
                                                    State = (int)dictCacheItem.State
                                                });

                return new DictationsContext { DictationInfos = dictationInfos.ToArray() };
            }
            catch (Exception ex)
            {
                Trace.LogError(ex);
                throw RegionalErrorHelper.CreateFaultForException(ex);
            }
        }

        /// <summary>
        /// Prepares the download of a dictation's attachment by writing an info file that links a
        /// new transfer ID to the attachment's path and returning a transfer token for it.
        /// </summary>
        public AttachmentInfo GetAttachmentInfo(Guid dictationId)
        {
            Trace.LogEnter("WebDriveServer", "GetAttachmentInfo", "dictationId: {0}", dictationId);

            try
            {
                var defender = new Defender();

                defender.AuthenticateUser();

                var dictFileNameHelper = new DictationFileNameHelper();

                var itemWithFolder = DictationCacheManager.I.GetCacheItemFromArchiveOrFinishedFolder(dictationId, defender.ArchiveFolderPath, defender.FinishedFolderPath);
                var filesFromCache = DictationController.I.GetDictationFilesForDictationCacheItem(itemWithFolder.DictationCacheItem, itemWithFolder.FolderPath);

                // The attachment is the one file that is neither a properly named audio file nor a
                // properly named XML file. SingleOrDefault throws if there are several such files
                // and returns null if there are none, which becomes
                // DictationFileNotFoundException.
                var attachment = filesFromCache.SingleOrDefault(x => !dictFileNameHelper.IsProperlyNamedAudioFile(x.Name) && !dictFileNameHelper.IsProperlyNamedXmlFile(x.Name));
                if (attachment == null)
                {
                    throw new DictationFileNotFoundException();
                }

                var transferId = Guid.NewGuid().ToString();
                var dictationChunkFolderPath = dictFileNameHelper.GetDictationChunkFileDir(transferId);
                if (!DirectoryHelper.directoryExists(dictationChunkFolderPath))
                {
                    DirectoryHelper.createDirectory(dictationChunkFolderPath);
                }

                var attachmentFilePath = Path.Combine(itemWithFolder.FolderPath, itemWithFolder.DictationCacheItem.Hierarchy, attachment.Name);
                // The info file in the transfer's chunk folder holds the attachment's full path as
                // its text, which ties the transfer ID to the file to serve.
                FileHelper.WriteAllTextWithRetry(dictFileNameHelper.GetDictationInfoFilePath(transferId), attachmentFilePath);

                var attachmentInfo = new AttachmentInfo
                {
                    FileName = attachment.Name,
                    FileSize = new FileInfo(attachmentFilePath).Length
                };

                string storageAccount = ConfigurationHelper.GetBaseURL(EMSUrlType.StorageAccount);

                // Unlike the token from GetBlobReferenceForUpload, this one also sets
                // BlobReference to the transfer ID.
                attachmentInfo.FileTransferToken = new FileTransferToken
                {
                    TransferId = transferId,
                    AccessSignature = "?accessSignature=" + transferId,
                    StorageAccount = storageAccount,
                    BlobReference = transferId
                };

                return attachmentInfo;
            }
            catch (Exception ex)
            {
                Trace.LogError(ex);
                throw RegionalErrorHelper.CreateFaultForException(ex);
            }
        }

        /// <summary>
        /// Checks that the client's view of the dictation matches the server's. If every file has
        /// an original, the dictation must still be cached; if none has one, it must not exist yet.
        /// The originals must also match the server files, and the cache item and its files are
        /// returned for the end phase.
        /// </summary>
        private ServerDictationInfo ValidateDictation(Guid dictationID, string folderPath, WebDriveFileClientStatusForUpload[] clientFileInfos)
        {
            Trace.LogEnter("WebDriveServer", "ValidateDictation", "dictationID: {0}", dictationID);

            var dictationCacheItem = DictationCacheManager.I.GetCacheItem(dictationID, folderPath);
            // All is true for an empty array, so with no files one of the first two checks always
            // throws: an uncached dictation throws deleted, and a cached one throws already
            // exists.
            if (clientFileInfos.All(x => x.OriginalFile != null) && dictationCacheItem == null)
            {
                throw new DictationDeletedOnServerException();
            }

            if (clientFileInfos.All(x => x.OriginalFile == null) && dictationCacheItem != null)
            {
                throw new DictationFileAlreadyExistsException(false);
            }

            if (dictationCacheItem == null)
            {
                // For a new dictation exactly one file name must end in .xml, otherwise Single
                // throws; the existence check uses that name without its extension, under the
                // file's hierarchy.
                var xmlFile = clientFileInfos.Single(x => x.CurrentFile.Name.EndsWith(".xml"));

                if (DirectoryHelper.CommonFastFileExists(Path.Combine(folderPath, xmlFile.CurrentFile.Hierarchy, Path.GetFileNameWithoutExtension(xmlFile.CurrentFile.Name)), Zentevik.GALNENIA.SpeechExec.Common.Enums.FileExistsCheckMethod.FileEnumeration))
                {
                    throw new DictationFileAlreadyExistsException(false);
                }
            }

            var dictationFilesForDictationCacheItem = DictationController.I.GetDictationFilesForDictationCacheItem(dictationCacheItem, folderPath);
            WebDriveFileInfoWithHash[] changedClientFiles;
            WebDriveFileInfoWithHash[] unchangedClientFiles;
            DictationController.I.CheckOriginalFilesMatching(clientFileInfos, dictationFilesForDictationCacheItem, out changedClientFiles, out unchangedClientFiles);
            // Validation passes only when both out arrays are empty; otherwise both are carried on
            // the exception, which the callers turn into a fault that includes the dictation and
            // folder IDs.
            if (changedClientFiles.Length > 0 || unchangedClientFiles.Length > 0)
            {
                throw new DictationChangedOnServerException(changedClientFiles, unchangedClientFiles);
            }

            return new ServerDictationInfo { CacheItem = dictationCacheItem, Files = dictationFilesForDictationCacheItem };
        }

        /// <summary>
        /// Moves one changed client file into the folder. An uploaded file is rebuilt from its
        /// chunks and hash-checked, and a file without a token is copied from the matching server
        /// file into a new temp folder. Any matching server file is then deleted and the temp file
        /// moved into place.
        /// </summary>
        private void EndUploadFile(WebDriveFileClientStatusForUploadWithToken currentClientFile, ServerDictationInfo serverDictInfo, string folderPath)
        {
            Trace.LogEnter("WebDriveServer", "EndUploadFile");

            var dfnh = new DictationFileNameHelper();
            string tempFilePath = "";
            if (currentClientFile.UploadToken != null)
            {
                string transferId = currentClientFile.UploadToken.TransferId;
                string blockListFilePath = dfnh.GetDictationBlockListFilePath(transferId);
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.Load(blockListFilePath);

                // The block IDs from the Latest entries are passed to the merge in document order.
                string[] blockIDs = XmlHelper.ReadBlockIDList(xmlDocument);

                tempFilePath = CombineWithinFolder(dfnh.GetDictationChunkFileDir(transferId), currentClientFile.CurrentFile.Name);
                FileChunkHelper.MergeDictationChunksAndDecrypt(transferId, blockIDs, tempFilePath);

                // The merged file's hash must equal the client's CurrentFile hash, otherwise the
                // upload fails before any server file is touched.
                if (!FileHelper.ComputeHash(tempFilePath).SequenceEqual(currentClientFile.CurrentFile.Hash))
                {
                    throw new DictationFileHashCheckFailedException();
                }
            }

            var matchingServerInfo = DictationController.I.GetMatchingDictationFileByExtension(currentClientFile.CurrentFile.Name, serverDictInfo.Files);

            if (matchingServerInfo != null)
            {
                string matchingServerDictationFilePath = Path.Combine(folderPath, matchingServerInfo.Name);
                if (currentClientFile.UploadToken == null)
                {
                    //create temp file if only the XML was modified
                    var tempTransferId = Guid.NewGuid().ToString();
                    // The new token is written back onto the client status so that the done flag
                    // and CleanupTemp later find this temp folder.
                    currentClientFile.UploadToken = new UploadToken { TransferId = tempTransferId };

                    var tempFolderPath = dfnh.GetDictationChunkFileDir(tempTransferId);
                    if (!DirectoryHelper.directoryExists(tempFolderPath))
                    {
                        DirectoryHelper.createDirectory(tempFolderPath);
                    }
                    tempFilePath = CombineWithinFolder(tempFolderPath, currentClientFile.CurrentFile.Name);
                    DirectoryHelper.copyFile(matchingServerDictationFilePath, tempFilePath);
                }
                // The server's old copy is deleted before the move because the match comes from
                // GetMatchingDictationFileByExtension, so its name can differ from the new file's
                // name.
                DirectoryHelper.deleteFile(matchingServerDictationFilePath, 20, 50);
            }

            // A missing target folder is recreated; any failure to create it is reported as
            // FolderNotFoundException.
            if (!DirectoryHelper.directoryExists(folderPath))
            {
                try
                {
                    DirectoryHelper.createDirectory(folderPath);
                }
                catch
                {
                    throw new FolderNotFoundException();
                }
            }

            var finalDictationFilePath = CombineWithinFolder(folderPath, currentClientFile.CurrentFile.Name);
            DirectoryHelper.moveFile(tempFilePath, finalDictationFilePath);
        }

        /// <summary>
        /// Resolves the combined path and rejects any name that leaves the folder by comparing it,
        /// ignoring case, with the folder path plus a trailing separator. For folder C:\d and name
        /// ..\x.wav the full path C:\x.wav lacks the prefix C:\d\ and throws, while sub\a.wav
        /// passes. The trailing separator stops a sibling such as C:\dx from counting as inside. An
        /// empty folder resolves to the current directory, and the unresolved Path.Combine result
        /// is returned.
        /// </summary>
        private static string CombineWithinFolder(string folderPath, string fileName)
        {
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(folderPath) ? "." : folderPath);
            var prefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? basePath : basePath + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(Path.Combine(basePath, fileName));
            if (!fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                throw new UnauthorizedAccessException("The file name refers to a location outside of the folder.");
            }

            return Path.Combine(folderPath, fileName);
        }

        /// <summary>
        /// Because it catches and logs its own exceptions, it never replaces an exception already
        /// propagating from EndUploadDictation's try block.
        /// </summary>
        private void CleanupTemp(IEnumerable<WebDriveFileClientStatusForUploadWithToken> changedClientFiles)
        {
            Trace.LogEnter("WebDriveServer", "CleanupTemp");

            try
            {
                var dfnh = new DictationFileNameHelper();
                //This code queues the temp folders for background removal; failures are only logged
                foreach (var changedClientFile in changedClientFiles)
                {
                    // A file that a failed end upload did not reach may have no token and no temp folder yet.
                    if (changedClientFile.UploadToken == null)
                    {
                        continue;
                    }
                    string transferId = changedClientFile.UploadToken.TransferId;
                    BackgroundPurgeHelper.AddToQueue(dfnh.GetDictationChunkFileDir(transferId));
                }
            }
            catch (Exception ex)
            {
                Trace.LogError(ex);
            }
        }
    }
}
