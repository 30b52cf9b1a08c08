using System;
using System.IO;
using System.ServiceModel;
using SELive.SELiveBroker.Service.Faults;
using SELive.Service.Web.Common.Types;
using SpExec.Enterprise.ADSync.Common;
using Xunit;

namespace Security.Tests
{
    public class EMSStartupTests
    {
        [Fact]
        public void TheStart_HandsTheGroupOverrideSettingsToTheDirectory()
        {
            var overrideFilePath = Path.GetTempFileName();
            File.WriteAllText(overrideFilePath, "{ ADGroupOverrideSettings: { groupNameOverrideEnabled: true, optionalOverrideGroupNames: { AuthorsAllowedToUseMobile: 'Legal' } } }");
            EMSServer.SetAppSetting("ADGroupOverrideSettingsFile", overrideFilePath);
            try
            {
                using (var server = new EMSServer())
                {
                    Assert.Equal("Legal", ADFunctionality.AuthorsAllowedToUseMobile);
                    var status = new[] { new WebDriveFileClientStatusForUpload { CurrentFile = EMSServer.FileInfo("a.wav.xml", new byte[] { 1 }) } };
                    Assert.Throws<FaultException<AuthenticationFault>>(() => server.Call(s => s.BeginUploadDictation(Guid.NewGuid(), Guid.NewGuid(), status), "alice"));
                    Assert.Throws<FaultException<EMS.Impl.RegionalService.Faults.DictationFault>>(() => server.Call(s => s.BeginUploadDictation(Guid.NewGuid(), Guid.NewGuid(), status), "bob"));
                }
            }
            finally
            {
                EMSServer.SetAppSetting("ADGroupOverrideSettingsFile", null);
                File.Delete(overrideFilePath);
            }
        }
    }
}
