/*
 * Captures log output in a MemoryAppender attached to the logging repository of ADFunctionality's
 * assembly. The test calls IsMatchingGroupNameOverride twice and expects one Fatal banner
 * mentioning the entry assembly and two Debug lines naming the method. The repository is reset in
 * finally, so later tests get no appender.
 */
using System.Linq;
using log4net.Appender;
using log4net.Core;
using SpExec.Enterprise.ADSync.Common;
using Zentevik.GALNENIA.SpeechExec.Internal.SELogging;
using Xunit;

namespace Security.Tests
{
    public class TraceTests
    {
        [Fact]
        public void ACallWritesItsLine_AndTheBannerOnce()
        {
            var appender = new MemoryAppender();
            log4net.Config.BasicConfigurator.Configure(log4net.LogManager.GetRepository(typeof(ADFunctionality).Assembly), appender);
            // Clearing the flag lets the banner be logged in this test even if earlier code has
            // already logged it.
            StartupTimeLogFlag.AssemblyInfoHasBeenLogged = false;
            try
            {
                ADFunctionality.IsMatchingGroupNameOverride(new ADGroupOverrideSettings());
                ADFunctionality.IsMatchingGroupNameOverride(new ADGroupOverrideSettings());

                var events = appender.GetEvents();
                // Assert.Single fails on zero or on two banners, so the second call must not log
                // it again.
                var banner = Assert.Single(events, e => e.Level == Level.Fatal);
                Assert.Contains("Entry assembly", banner.RenderedMessage);
                Assert.Equal(2, events.Count(e => e.Level == Level.Debug && e.RenderedMessage == "ADFunctionality.IsMatchingGroupNameOverride()"));
            }
            finally
            {
                log4net.LogManager.GetRepository(typeof(ADFunctionality).Assembly).ResetConfiguration();
            }
        }
    }
}
