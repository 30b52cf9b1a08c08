/*
 * Declares the logging calls the modules use: one enabled check and one write method for each
 * level, plus a separate usage channel with its own check.
 */
using System;

namespace Zentevik.GALNENIA.SpeechExec.Internal.Logging
{
    public interface ILog
    {
        bool IsInfoEnabled { get; }
        bool IsDebugEnabled { get; }
        bool IsWarnEnabled { get; }
        bool IsErrorEnabled { get; }
        bool IsUsageLogEnabled { get; }

        void Info(string message);
        void Debug(string message);
        void Warn(string message);
        void Error(string message);
        void Fatal(string message);
        void UsageLog(string message);
    }
}
