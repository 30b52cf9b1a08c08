/*
 * Exercises the WebDriveServer service, and the helpers behind it, through a fresh EMSServer for
 * each test, with files written straight into a user's Finished folder. WriteDictation lays down
 * an audio file, its XML properties and an optional PDF attachment, and returns the dictation ID.
 * Fault unwraps the detail of a typed SOAP fault. The tests call the service through Call, or use
 * the DictationController, DictationCacheManager, SpeechServiceController and BackEndHelper
 * singletons directly. Refused callers must leave no folders behind, and storage URLs without a
 * known signature must get 403.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Net.Http;
using System.Text;
using System.Xml;
using EMS.Impl.CacheManagement;
using EMS.Impl.Controllers;
using EMS.Impl.Helpers;
using EMS.Impl.RegionalService.Faults;
using SELive.SELiveBroker.Service;
using SELive.SELiveBroker.Service.Faults;
using SELive.Service.Web.Common.Types;
using Zentevik.GALNENIA.SpeechExec.BackEnd.BackEndProxy;
using Zentevik.GALNENIA.SpeechExec.Common.Utility;
using Zentevik.GALNENIA.SpeechExec.DictController;
using Xunit;

namespace Security.Tests
{
    public class WebDriveServerTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own server; the license upload test makes a second one,
        /// whose settings then replace these in the shared app settings.
        /// </summary>
        private readonly EMSServer _Server = new EMSServer();
        private readonly Guid _FolderId = Guid.NewGuid();

        public void Dispose() => _Server.Dispose();

        /// <summary>
        /// The properties XML carries only the dictation ID and the state, and the state defaults
        /// to Finished.
        /// </summary>
        private static byte[] Properties(Guid dictationId, string state = "Finished") =>
            Encoding.UTF8.GetBytes($"<DictationProperties><DictationID>{dictationId}</DictationID><State>{state}</State></DictationProperties>");

        /// <summary>
        /// Writes a dictation into the user's Finished folder as the server keeps it.
        /// </summary>
        private Guid WriteDictation(string name, bool withAttachment, string state = "Finished", string user = "alice")
        {
            var id = Guid.NewGuid();
            var finished = _Server.FinishedFolder(user);
            Directory.CreateDirectory(finished);
            // The files share one base name: name.wav, name.wav.xml for the properties, and
            // name.pdf for the attachment; the attachment test expects rec1.pdf back for rec1.
            File.WriteAllBytes(Path.Combine(finished, name + ".wav"), Audio);
            File.WriteAllBytes(Path.Combine(finished, name + ".wav.xml"), Properties(id, state));
            if (withAttachment)
            {
                File.WriteAllBytes(Path.Combine(finished, name + ".pdf"), Attachment);
            }
            return id;
        }

        private static readonly byte[] Audio = { 1, 2, 3, 4, 5, 6, 7 };
        private static readonly byte[] Attachment = Encoding.UTF8.GetBytes("attached report");

        /// <summary>
        /// Assert.Throws requires exactly FaultException&lt;TDetail&gt;, so a plain FaultException
        /// or one with another detail type fails the test.
        /// </summary>
        private static TDetail Fault<TDetail>(Action call) => Assert.Throws<FaultException<TDetail>>(call).Detail;

        [Fact]
        public void UploadByAnAllowedUser_GetsTheLicenseFault_AndWritesNothing()
        {
            // A separate server is wired to a live license listener, so the upload reaches the
            // license check and fails with EMSLicenseAuthenticationFailed.
            var licensePort = EMSServer.FreePort();
            using (var licenseServer = LicenseServerStandIn.Start(licensePort))
            using (var server = new EMSServer(licensePort))
            {
                // The upload lists two files, the audio and its properties, each described by its
                // MD5 hash.
                var status = new[] { new WebDriveFileClientStatusForUpload { CurrentFile = EMSServer.FileInfo("memo1.wav", Audio) }, new WebDriveFileClientStatusForUpload { CurrentFile = EMSServer.FileInfo("memo1.wav.xml", Properties(Guid.NewGuid())) } };

                var fault = Fault<AuthenticationFault>(() => server.Call(s => s.BeginUploadDictation(Guid.NewGuid(), _FolderId, status)));

                Assert.Equal(AuthenticationErrors.EMSLicenseAuthenticationFailed, fault.Error);
                // A refused upload must create neither the Finished folder nor a Transfers folder
                // under the temp root.
                Assert.False(Directory.Exists(server.FinishedFolder()));
                Assert.False(Directory.Exists(Path.Combine(server.TempRoot, "Transfers")));
            }
        }

        [Fact]
        public void GetDictationsInfo_FirstCall_ListsTheDictationsAlreadyInFinished()
        {
            var withAttachment = WriteDictation("seeded", true);
            // In the returned infos, the Finished dictation has state 0 and this Done one has
            // state 1.
            var plain = WriteDictation("plain", false, "Done");

            // Here the result lists the two known IDs in the requested order and leaves out the
            // random third ID.
            var infos = _Server.Call(s => s.GetDictationsInfo(new[] { withAttachment, plain, Guid.NewGuid() })).DictationInfos;

            Assert.Equal(new[] { withAttachment, plain }, infos.Select(i => i.ID));
            Assert.Equal(new[] { true, false }, infos.Select(i => i.HasAttachment));
            Assert.Equal(new[] { 0, 1 }, infos.Select(i => i.State));
            var bobs = WriteDictation("bobs", false, user: "bob"); // no background scan to race with
            // GetAllCacheItems on bob's folder returns the new dictation without any service call
            // listing that folder first.
            Assert.Equal(bobs, Assert.Single(DictationCacheManager.I.GetAllCacheItems(new[] { bobs }, _Server.FinishedFolder("bob"))).DictationID);
        }

        [Fact]
        public void GetAttachmentInfo_SendsTheClientToItsDownload()
        {
            var id = WriteDictation("rec1", true);

            var attachment = _Server.Call(s => s.GetAttachmentInfo(id));

            Assert.Equal("rec1.pdf", attachment.FileName);
            Assert.Equal(Attachment.Length, attachment.FileSize);
            var token = attachment.FileTransferToken;
            // The download URL joins StorageAccount, BlobReference and AccessSignature, and Web's
            // storage route must return exactly the attachment bytes.
            Assert.Equal(Attachment, _Server.Web.GetByteArrayAsync(token.StorageAccount + token.BlobReference + token.AccessSignature).Result);

            var plain = WriteDictation("plain", false);
            // A dictation without a PDF gives a DictationFault with reason FileNotFound.
            Assert.Equal(DictationFaultReason.FileNotFound, Fault<DictationFault>(() => _Server.Call(s => s.GetAttachmentInfo(plain))).Reason);
        }

        [Fact]
        public void SettingsCalls_FollowTheUsersSpeechServiceSettings()
        {
            var transcription = _Server.Call(s => s.GetTranscriptionServiceAccountSettings());
            Assert.True(transcription.IsTranscriptionServiceEnabled && transcription.IsMultiSpeakerTranscriptionEnabled);
            var recognition = _Server.Call(s => s.GetNdevSrSettings());
            Assert.True(recognition.IsNdevSrEnabled);
            Assert.Equal("en-US;de-DE", recognition.SupportedNdevLanguageCodes);
            // The author role gets exactly one configured folder, of type Finished.
            var folder = Assert.Single(_Server.Call(s => s.GetUserSettings("alice@example.org", UserRole.Author)).FolderConfiguration.Folders);
            Assert.Equal(FolderType.Finished, folder.FolderType);

            // bob has no User entry in the SpeechService settings, and his calls come back with
            // transcription off and an empty string for preferred languages.
            Assert.False(_Server.Call(s => s.GetTranscriptionServiceAccountSettings(), "bob").IsTranscriptionServiceEnabled);
            Assert.Equal("", _Server.Call(s => s.GetNdevSrSettings(), "bob").PreferredNdevLanguageCodes);
        }

        [Fact]
        public void StorageAccount_KeepsTheBlocksOfAnOpenTransfer_ThatMergeIntoTheUploadedFile()
        {
            // The chunk directory is created before the upload, and the block list is later read
            // from the path that DictationFileNameHelper gives for the same transfer ID.
            var transferId = Guid.NewGuid().ToString();
            var names = new DictationFileNameHelper();
            Directory.CreateDirectory(names.GetDictationChunkFileDir(transferId));

            _Server.PutBlob(_Server.Call(s => s.GetBlobReferenceForUpload(_FolderId, transferId)), Audio);
            var blockList = new XmlDocument();
            blockList.Load(names.GetDictationBlockListFilePath(transferId));
            var merged = Path.Combine(_Server.Root, "merged.wav");
            // Merging the chunks in block-list order and decrypting them must give back exactly
            // the uploaded bytes.
            FileChunkHelper.MergeDictationChunksAndDecrypt(transferId, XmlHelper.ReadBlockIDList(blockList), merged);

            Assert.Equal(Audio, File.ReadAllBytes(merged));
            // A random access signature matches no transfer, so both the block put and the read
            // get 403; the escaped "..%2F.." signature gets 403 too.
            var unknown = "http://127.0.0.1/storage/x?accessSignature=" + Guid.NewGuid();
            Assert.Equal(System.Net.HttpStatusCode.Forbidden, _Server.Web.PutAsync(unknown + "&comp=block&blockid=AA==", new ByteArrayContent(Audio)).Result.StatusCode);
            Assert.Equal(System.Net.HttpStatusCode.Forbidden, _Server.Web.GetAsync(unknown).Result.StatusCode);
            Assert.Equal(System.Net.HttpStatusCode.Forbidden, _Server.Web.GetAsync("http://127.0.0.1/storage/x?accessSignature=..%2F..").Result.StatusCode);
        }

        [Fact]
        public void CompareRules_FindChangedOriginalsAndTheFilesToStore()
        {
            // The server holds rec1.wav hashed from Audio and rec1.wav.xml hashed from Attachment;
            // every client file's current content is Audio.
            var server = new[] { EMSServer.FileInfo("rec1.wav", Audio), EMSServer.FileInfo("rec1.wav.xml", Attachment) };
            // This local function hides System.IO.File for the rest of this method.
            WebDriveFileClientStatusForUploadWithToken File(string name, byte[] original, bool uploaded = false) => new WebDriveFileClientStatusForUploadWithToken
            {
                OriginalFile = original == null ? null : EMSServer.FileInfo(name, original),
                CurrentFile = EMSServer.FileInfo(name, Audio),
                UploadToken = uploaded ? new UploadToken { TransferId = Guid.NewGuid().ToString() } : null
            };

            // With the rec1.wav original differing from the server's copy and rec1.pdf missing on
            // the server, those two are changed and rec1.wav.xml alone is unchanged; when both
            // originals match, both lists stay empty.
            DictationController.I.CheckOriginalFilesMatching(new[] { File("rec1.wav", new byte[] { 0 }), File("rec1.wav.xml", Attachment), File("rec1.pdf", Attachment) }, server, out var changed, out var unchanged);
            Assert.Equal(new[] { "rec1.wav", "rec1.pdf" }, changed.Select(f => f.Name));
            Assert.Equal("rec1.wav.xml", Assert.Single(unchanged).Name);
            DictationController.I.CheckOriginalFilesMatching(new[] { File("rec1.wav", Audio), File("rec1.wav.xml", Attachment) }, server, out changed, out unchanged);
            Assert.Empty(changed);
            Assert.Empty(unchanged);

            // rec1.wav's current bytes match the server's and it is left out; rec1.wav.xml, which
            // differs from the server's copy and carries an upload token, and the new rec2.pdf are
            // the files to store.
            var toStore = DictationController.I.DetermineAllChangedFiles(new[] { File("rec1.wav", Audio), File("rec1.wav.xml", Attachment, true), File("rec2.pdf", Attachment) }, server);
            Assert.Equal(new[] { "rec1.wav.xml", "rec2.pdf" }, toStore.Select(f => f.CurrentFile.Name));
        }

        [Fact]
        public void TheUploadsBookkeeping_CacheQueueAndHistory()
        {
            var id = WriteDictation("rec1", false);
            var finished = _Server.FinishedFolder();
            var properties = DictationController.I.GetDictationProperty(Path.Combine(finished, "rec1.wav"));

            // The properties were read from the audio path, and the cache keys each item by
            // dictation ID and folder.
            DictationCacheManager.I.AddOrUpdateDictationCacheItem(id, finished, properties);
            Assert.False(DictationCacheManager.I.GetCacheItem(id, finished).HasAttachment);
            // Writing the PDF and then adding again shows that an update recomputes HasAttachment
            // from the disk.
            File.WriteAllBytes(Path.Combine(finished, "rec1.pdf"), Attachment);
            DictationCacheManager.I.AddOrUpdateDictationCacheItem(id, finished, properties);
            Assert.True(DictationCacheManager.I.GetCacheItem(id, finished).HasAttachment);

            // For alice, a queue entry named by the dictation ID appears under SpeechServiceQueue
            // in the temp root and contains the file path; for bob, who has no speech service
            // entry, none appears.
            SpeechServiceController.I.SendDictationToUploadQueueIfNeeded(id, properties, "alice", "pw", properties.FilePath, new byte[] { 9 });
            var entry = File.ReadAllText(Path.Combine(_Server.TempRoot, "SpeechServiceQueue", id + ".xml"));
            Assert.Contains(properties.FilePath, entry);
            var bobsId = Guid.NewGuid();
            SpeechServiceController.I.SendDictationToUploadQueueIfNeeded(bobsId, properties, "bob", "pw", properties.FilePath, new byte[] { 9 });
            Assert.False(File.Exists(Path.Combine(_Server.TempRoot, "SpeechServiceQueue", bobsId + ".xml")));

            // The first add returns true and a repeat returns false. The history file named by the
            // ID then has two lines, the first ending with the tab-separated download entry and
            // the file name.
            Assert.True(BackEndHelper.I.AddDpmDownloadedDictationInformation(properties, "rec1.wav"));
            Assert.False(BackEndHelper.I.AddDpmDownloadedDictationInformation(properties, "rec1.wav"));
            var history = File.ReadAllLines(Path.Combine(_Server.TempRoot, "DictationHistory", id + ".history"));
            Assert.Equal(2, history.Length);
            Assert.EndsWith("\tDownloaded from device\trec1.wav", history[0]);
            // The properties also gain a DpmDownloadedDateTime value.
            Assert.NotNull(properties["DpmDownloadedDateTime"]);
        }

        [Fact]
        public void WrongPasswordsAndUsersNotAllowedToUseMobile_AreRefused()
        {
            // A wrong password for alice is refused with an AuthenticationFault.
            Assert.IsType<AuthenticationFault>(Fault<AuthenticationFault>(() => _Server.Call(s => s.GetUserSettings("alice", UserRole.Author), "alice", "wrong")));
            var status = new[] { new WebDriveFileClientStatusForUpload { CurrentFile = EMSServer.FileInfo("b.wav", Audio) } };
            // tina's password is right and she is in SEEAllowedAuthMobile, but she is in no group
            // under SEEAllowedAuth; her upload fails with AuthenticationFailed, not with the
            // license error.
            Assert.Equal(AuthenticationErrors.AuthenticationFailed, Fault<AuthenticationFault>(() => _Server.Call(s => s.BeginUploadDictation(Guid.NewGuid(), _FolderId, status), "tina")).Error);
        }
    }
}
