/*
 * Wraps log4net behind ILog. The static constructor configures log4net once, before any logger
 * exists, and GetLogger builds an instance tied to two named log4net loggers. The static LogError
 * calls need no instance and write to one fixed logger instead.
 */
using System;
using log4net.Config;

namespace Zentevik.GALNENIA.SpeechExec.Internal.Logging
{
    /// <summary>
    /// The program's logging wrapper: each module logger hands its lines to the log4net logger of
    /// the same name, and its usage lines to "[name].Usage". log4net is configured from the host's
    /// config file (its log4net section).
    /// </summary>
    public class Logger : ILog
    {
        private const string FallbackLoggerName = "SpeechExec";

        private readonly log4net.ILog _Log;
        private readonly log4net.ILog _UsageLog;

        static Logger()
        {
            // Configure runs only when the host's config file has a log4net section.
            if (System.Configuration.ConfigurationManager.GetSection("log4net") != null)
            {
                XmlConfigurator.Configure();
            }
        }

        private Logger(string name)
        {
            // Both loggers are taken from this assembly's repository, the one that
            // XmlConfigurator.Configure fills when called from here, so their levels and appenders
            // come from that configuration.
            _Log = log4net.LogManager.GetLogger(typeof(Logger).Assembly, name);
            _UsageLog = log4net.LogManager.GetLogger(typeof(Logger).Assembly, name + ".Usage");
        }

        public static ILog GetLogger(string name)
        {
            return new Logger(name);
        }

        public static void LogError(string message)
        {
            // log4net returns the same logger for the same name, so looking it up on every call
            // costs no new object.
            log4net.LogManager.GetLogger(typeof(Logger).Assembly, FallbackLoggerName).Error(message);
        }

        public static void LogError(Exception exception)
        {
            LogError(ExceptionManagement.ExceptionManager.ExceptionString(exception));
        }

        public bool IsInfoEnabled => _Log.IsInfoEnabled;
        public bool IsDebugEnabled => _Log.IsDebugEnabled;
        public bool IsWarnEnabled => _Log.IsWarnEnabled;
        public bool IsErrorEnabled => _Log.IsErrorEnabled;
        /// <summary>
        /// UsageLog writes at Info, so the usage channel counts as enabled exactly when its
        /// logger's Info level is on.
        /// </summary>
        public bool IsUsageLogEnabled => _UsageLog.IsInfoEnabled;

        public void Info(string message) => _Log.Info(message);
        public void Debug(string message) => _Log.Debug(message);
        public void Warn(string message) => _Log.Warn(message);
        public void Error(string message) => _Log.Error(message);
        public void Fatal(string message) => _Log.Fatal(message);
        public void UsageLog(string message) => _UsageLog.Info(message);
    }
}
