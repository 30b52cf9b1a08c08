using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Net.Http;
using System.Text;
using EMS.Impl.RegionalService.Faults;
using SELive.SELiveBroker.Service.Faults;
using SELive.Service.Web.Common.Types;
using Xunit;

namespace Security.Tests
{
    public class WebDriveServerTests : IDisposable
    {
        private readonly EMSServer _Server = new EMSServer();
        private readonly Guid _FolderId = Guid.NewGuid();

        public void Dispose() => _Server.Dispose();

        private static byte[] Properties(Guid dictationId, string extra = "") =>
            Encoding.UTF8.GetBytes($"<DictationProperties><DictationID>{dictationId}</DictationID><State>Finished</State>{extra}</DictationProperties>");

        /// <summary>
        /// Uploads the files as a client does: begin, the blocks of each file that has a token, end.
        /// </summary>
        private void Upload(Guid dictationId, params (string name, byte[] content, WebDriveFileInfoWithHash original)[] files)
        {
            var status = files.Select(f => new WebDriveFileClientStatusForUpload { OriginalFile = f.original, CurrentFile = EMSServer.FileInfo(f.name, f.content) }).ToArray();
            var results = _Server.Call(s => s.BeginUploadDictation(dictationId, _FolderId, status));
            var withTokens = files.Select((f, i) => new WebDriveFileClientStatusForUploadWithToken
            {
                OriginalFile = f.original,
                CurrentFile = status[i].CurrentFile,
                UploadToken = results.SingleOrDefault(r => r.Name == f.name)?.UploadToken
            }).ToArray();
            foreach (var file in withTokens.Where(f => f.UploadToken != null))
            {
                var token = _Server.Call(s => s.GetBlobReferenceForUpload(_FolderId, file.UploadToken.TransferId));
                _Server.PutBlob(token, files.Single(f => f.name == file.CurrentFile.Name).content);
            }
            _Server.Call(s => { s.EndUploadDictation(dictationId, _FolderId, _FolderId, withTokens, new WebDriveFileClientStatusForUploadWithToken[0]); return 0; });
        }

        private Guid UploadNewDictation(string name = "rec1")
        {
            var id = Guid.NewGuid();
            Upload(id, (name + ".wav", Audio, null), (name + ".wav.xml", Properties(id), null), (name + ".pdf", Attachment, null));
            return id;
        }

        private static readonly byte[] Audio = { 1, 2, 3, 4, 5, 6, 7 };
        private static readonly byte[] Attachment = Encoding.UTF8.GetBytes("attached report");

        private static TDetail Fault<TDetail>(Action call) => Assert.Throws<FaultException<TDetail>>(call).Detail;

        [Fact]
        public void UploadDictation_LandsInFinished_IsCachedQueuedAndRecorded()
        {
            var id = UploadNewDictation();

            var finished = _Server.FinishedFolder();
            Assert.Equal(Audio, File.ReadAllBytes(Path.Combine(finished, "rec1.wav")));
            Assert.Equal(Attachment, File.ReadAllBytes(Path.Combine(finished, "rec1.pdf")));
            Assert.Contains("<DpmDownloadedDateTime>", File.ReadAllText(Path.Combine(finished, "rec1.wav.xml")));
            Assert.Contains("rec1", File.ReadAllText(Path.Combine(_Server.TempRoot, "DictationHistory", id + ".history")));
            Assert.Contains(Path.Combine(finished, "rec1.wav"), File.ReadAllText(Path.Combine(_Server.TempRoot, "SpeechServiceQueue", id + ".xml")));

            var info = Assert.Single(_Server.Call(s => s.GetDictationsInfo(new[] { id, Guid.NewGuid() })).DictationInfos);
            Assert.Equal(id, info.ID);
            Assert.True(info.HasAttachment);
            Assert.Equal(0, info.State);
        }

        [Fact]
        public void GetAttachmentInfo_SendsTheClientToItsDownload()
        {
            var id = UploadNewDictation();

            var attachment = _Server.Call(s => s.GetAttachmentInfo(id));

            Assert.Equal("rec1.pdf", attachment.FileName);
            Assert.Equal(Attachment.Length, attachment.FileSize);
            var token = attachment.FileTransferToken;
            Assert.Equal(Attachment, _Server.Web.GetByteArrayAsync(token.StorageAccount + token.BlobReference + token.AccessSignature).Result);
        }

        [Fact]
        public void GetDictationsInfo_ReadsDictationsAlreadyInTheFolder()
        {
            var id = Guid.NewGuid();
            var finished = _Server.FinishedFolder();
            Directory.CreateDirectory(finished);
            File.WriteAllBytes(Path.Combine(finished, "old.dss"), Audio);
            File.WriteAllText(Path.Combine(finished, "old.dss.xml"), Encoding.UTF8.GetString(Properties(id)).Replace("Finished</State>", "Done</State>"));

            DictationInfo info = null; // the folder is scanned in the background
            for (var attempt = 0; attempt < 50 && info == null; attempt++)
            {
                info = _Server.Call(s => s.GetDictationsInfo(new[] { id })).DictationInfos.SingleOrDefault() ?? Wait();
            }
            Assert.False(info.HasAttachment);
            Assert.Equal(DictationFaultReason.FileNotFound, Fault<DictationFault>(() => _Server.Call(s => s.GetAttachmentInfo(id))).Reason);
            Assert.Equal(1, info.State);
        }

        private static DictationInfo Wait()
        {
            System.Threading.Thread.Sleep(100);
            return null;
        }

        [Fact]
        public void SettingsCalls_FollowTheUsersSpeechServiceSettings()
        {
            var transcription = _Server.Call(s => s.GetTranscriptionServiceAccountSettings());
            Assert.True(transcription.IsTranscriptionServiceEnabled && transcription.IsMultiSpeakerTranscriptionEnabled);
            var recognition = _Server.Call(s => s.GetNdevSrSettings());
            Assert.True(recognition.IsNdevSrEnabled);
            Assert.Equal("en-US;de-DE", recognition.SupportedNdevLanguageCodes);
            var folder = Assert.Single(_Server.Call(s => s.GetUserSettings("alice@example.org", UserRole.Author)).FolderConfiguration.Folders);
            Assert.Equal(FolderType.Finished, folder.FolderType);

            Assert.False(_Server.Call(s => s.GetTranscriptionServiceAccountSettings(), "bob").IsTranscriptionServiceEnabled);
            Assert.Equal("", _Server.Call(s => s.GetNdevSrSettings(), "bob").PreferredNdevLanguageCodes);
        }

        [Fact]
        public void UpdateDictation_ReplacesChangedFilesAndRenamesTheRest()
        {
            var id = UploadNewDictation();
            var newProperties = Properties(id, "<Author>alice</Author>");

            Upload(id, ("rec2.wav", Audio, EMSServer.FileInfo("rec1.wav", Audio)),
                ("rec2.wav.xml", newProperties, EMSServer.FileInfo("rec1.wav.xml", File.ReadAllBytes(Path.Combine(_Server.FinishedFolder(), "rec1.wav.xml")))),
                ("rec2.pdf", Attachment, EMSServer.FileInfo("rec1.pdf", Attachment)));

            Assert.Equal(new[] { "rec2.pdf", "rec2.wav", "rec2.wav.xml" }, Directory.GetFiles(_Server.FinishedFolder()).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
            Assert.Equal(Audio, File.ReadAllBytes(Path.Combine(_Server.FinishedFolder(), "rec2.wav")));
            Assert.Contains("<Author>alice</Author>", File.ReadAllText(Path.Combine(_Server.FinishedFolder(), "rec2.wav.xml")));
            Assert.Equal("rec2.pdf", _Server.Call(s => s.GetAttachmentInfo(id)).FileName);
        }

        [Fact]
        public void UploadConflicts_ReachTheClientAsDictationFaults()
        {
            var id = UploadNewDictation();
            var properties = System.IO.File.ReadAllBytes(Path.Combine(_Server.FinishedFolder(), "rec1.wav.xml"));
            WebDriveFileClientStatusForUpload File(string name, byte[] content, byte[] original) =>
                new WebDriveFileClientStatusForUpload { OriginalFile = original == null ? null : EMSServer.FileInfo(name, original), CurrentFile = EMSServer.FileInfo(name, content) };
            DictationFault Begin(Guid dictationId, params WebDriveFileClientStatusForUpload[] files) =>
                Fault<DictationFault>(() => _Server.Call(s => s.BeginUploadDictation(dictationId, _FolderId, files)));

            var changed = Begin(id, File("rec1.wav", Audio, new byte[] { 0 }), File("rec1.wav.xml", properties, properties));
            Assert.Equal(DictationFaultReason.ChangedOnServer, changed.Reason);
            Assert.Equal("rec1.wav", Assert.Single(changed.ChangedFiles).Name);
            Assert.Equal("rec1.wav.xml", Assert.Single(changed.UnchangedFiles).Name);

            Assert.Equal(DictationFaultReason.DeletedOnServer, Begin(Guid.NewGuid(), File("rec9.wav", Audio, Audio), File("rec9.wav.xml", properties, properties)).Reason);
            Assert.Equal(DictationFaultReason.AlreadyExists, Begin(id, File("rec1.wav", Audio, null), File("rec1.wav.xml", properties, null)).Reason);
            Assert.Equal(DictationFaultReason.AlreadyExists, Begin(Guid.NewGuid(), File("rec1.wav", Audio, null), File("rec1.wav.xml", properties, null)).Reason);
            Assert.Equal(DictationFaultReason.NotSupported, Begin(Guid.NewGuid(), File("rec3.wav.xml", properties, null)).Reason);

            var newId = Guid.NewGuid();
            var status = new[] { new WebDriveFileClientStatusForUploadWithToken { CurrentFile = EMSServer.FileInfo("rec4.wav", Audio) }, new WebDriveFileClientStatusForUploadWithToken { CurrentFile = EMSServer.FileInfo("rec4.wav.xml", Properties(newId)) } };
            var results = _Server.Call(s => s.BeginUploadDictation(newId, _FolderId, status.Select(f => File(f.CurrentFile.Name, Audio, null)).ToArray()));
            foreach (var file in status)
            {
                file.UploadToken = results.Single(r => r.Name == file.CurrentFile.Name).UploadToken;
                _Server.PutBlob(_Server.Call(s => s.GetBlobReferenceForUpload(_FolderId, file.UploadToken.TransferId)), new byte[] { 6, 6, 6 });
            }
            var hashFault = Fault<DictationFault>(() => _Server.Call(s => { s.EndUploadDictation(newId, _FolderId, _FolderId, status, new WebDriveFileClientStatusForUploadWithToken[0]); return 0; }));
            Assert.Equal(DictationFaultReason.HashCheckFailed, hashFault.Reason);
            Assert.False(System.IO.File.Exists(Path.Combine(_Server.FinishedFolder(), "rec4.wav")));
        }

        [Fact]
        public void WrongPasswordsAndUsersNotAllowedToUseMobile_AreRefused()
        {
            Assert.IsType<AuthenticationFault>(Fault<AuthenticationFault>(() => _Server.Call(s => s.GetUserSettings("alice", UserRole.Author), "alice", "wrong")));
            var status = new[] { new WebDriveFileClientStatusForUpload { CurrentFile = EMSServer.FileInfo("b.wav", Audio) } };
            Fault<AuthenticationFault>(() => _Server.Call(s => s.BeginUploadDictation(Guid.NewGuid(), _FolderId, status), "tina"));
            Fault<AuthenticationFault>(() => _Server.Call(s => s.GetBlobReferenceForUpload(_FolderId, Guid.NewGuid().ToString()), "nobody"));
        }

        [Fact]
        public void StorageAccount_ServesOnlyOpenTransfers()
        {
            var unknown = "http://127.0.0.1/storage/x?accessSignature=" + Guid.NewGuid();
            Assert.Equal(System.Net.HttpStatusCode.Forbidden, _Server.Web.PutAsync(unknown + "&comp=block&blockid=AA==", new ByteArrayContent(Audio)).Result.StatusCode);
            Assert.Equal(System.Net.HttpStatusCode.Forbidden, _Server.Web.GetAsync(unknown).Result.StatusCode);
            Assert.Equal(System.Net.HttpStatusCode.Forbidden, _Server.Web.GetAsync("http://127.0.0.1/storage/x?accessSignature=..%2F..").Result.StatusCode);
        }
    }
}
