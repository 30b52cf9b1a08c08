/*
 * Checks what EMSStartup.Register sets up: the two Web API routes in order, the history path
 * strategy from ObjectFactory rooted in the temp root, and the directory object accepting alice
 * with password pw. The EMSServer is created first, so the app settings and the directory file
 * exist before Register runs. Disposing it removes the folders afterwards.
 */
using System.IO;
using System.Linq;
using System.Web.Http;
using EMS.Impl;
using EMS.Impl.Controllers.BackEnd;
using SpExec.Enterprise.ADSync.Common;
using Xunit;
using Zentevik.GALNENIA.SpeechExec.BackEnd.BackEndProxy.DictationHistory;
using Zentevik.GALNENIA.SpeechExec.Core;

namespace Security.Tests
{
    public class EMSStartupTests
    {
        [Fact]
        public void TheStart_JoinsTheRoutesTheHistoryStrategyAndTheDirectory()
        {
            using (var server = new EMSServer())
            {
                var config = new HttpConfiguration();
                EMSStartup.Register(config);

                Assert.Equal(new[] { "api/test", "storage/{blob}" }, config.Routes.Select(r => r.RouteTemplate));
                var history = ObjectFactory.GetInstance<IHistoryPathStrategy>();
                Assert.IsType<EMSTempRootHistoryPathStrategy>(history);
                Assert.Equal(Path.Combine(server.TempRoot, "DictationHistory"), history.HistoryFilesPath);
                // ValidateCredentials succeeds here because EMSServer has just set
                // AD_DIRECTORY_FILE to the standard directory, where every password is pw.
                Assert.True(ObjectFactory.GetInstance<ADFunctionality>().ValidateCredentials("alice", "pw"));
                Assert.Equal("SEEAllowedAuthMobile", ADFunctionality.AuthorsAllowedToUseMobile);
            }
        }
    }
}
