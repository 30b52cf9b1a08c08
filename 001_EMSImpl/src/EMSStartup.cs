using System;
using System.Web.Http;
using EMS.Impl.Controllers.BackEnd;
using EMS.Impl.Helpers;
using Enterprise.ServiceCommon.Data;
using SpExec.Enterprise.ADSync.Common;
using Zentevik.GALNENIA.SpeechExec.BackEnd.BackEndProxy.DictationHistory;
using Zentevik.GALNENIA.SpeechExec.Core;

namespace EMS.Impl
{
    /// <summary>
    /// The EMS's start, as its host runs it once: the Web API routes, and the classes that the
    /// services get from ObjectFactory.
    /// </summary>
    public static class EMSStartup
    {
        public static void Register(HttpConfiguration config)
        {
            config.Routes.MapHttpRoute("ConfigurationTest", "api/test", new { controller = "Test" });
            var storagePath = new Uri(ConfigurationHelper.GetBaseURL(EMSUrlType.StorageAccount)).AbsolutePath.Trim('/');
            config.Routes.MapHttpRoute("StorageAccount", (storagePath.Length > 0 ? storagePath + "/" : "") + "{blob}", new { controller = "StorageAccount" });

            ObjectFactory.Register<IHistoryPathStrategy>(new EMSTempRootHistoryPathStrategy());

            // The AD group names: the defaults.
            ObjectFactory.Register(new ADFunctionality(null));
        }
    }
}
