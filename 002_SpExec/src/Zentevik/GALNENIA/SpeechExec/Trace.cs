/*
 * Writes the module's diagnostic log through one static logger obtained by assembly name, with
 * methods for info, debug, warning, error and usage output. The static constructor builds a
 * startup banner with entry assembly, version, OS, workstation, user and DPI scaling. Most writers
 * call innerLogStartupInfo first, which emits that banner once before the first message and then
 * sets a shared flag so it is not repeated. The level writers check that the logger exists and the
 * level is enabled before formatting anything. The error writers fall back to Logger.LogError when
 * there is no module logger.
 */
using System;
using Zentevik.GALNENIA.SpeechExec.Internal;
using Zentevik.GALNENIA.SpeechExec.Internal.ExceptionManagement;
using Zentevik.GALNENIA.SpeechExec.Internal.Logging;
using Zentevik.GALNENIA.SpeechExec.Internal.SELogging;
using System.Runtime.CompilerServices;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;

namespace Zentevik.GALNENIA.SpeechExec
{
    #region class Trace

    /// <summary>
    /// All members are static and share ModuleLogger and the banner string.
    /// </summary>
    [ExcludeFromCodeCoverage]
    class Trace
    {
        #region members -------------------------------------------------
        /// <summary>
        /// Set only by the static constructor and checked for null by each method before use.
        /// </summary>
        private static ILog ModuleLogger = null;
        // string with startup information
        static string m_sStartupInfo = "";
        #endregion members ----------------------------------------------

        #region constructor

        static Trace()
        {
            // The logger is named after the assembly holding Trace, so all classes in it log under
            // one name.
            ModuleLogger = Logger.GetLogger(typeof(Trace).Assembly.GetName().Name);

            try
            {
                Assembly entryAssembly = Assembly.GetEntryAssembly();
                // GetEntryAssembly can return null, for example when the process is started from
                // unmanaged code; the assembly holding Trace is used then.
                entryAssembly = entryAssembly ?? Assembly.GetExecutingAssembly();
                if (entryAssembly != null)
                {
                    var assemblyName = entryAssembly.GetName();

                    // A scale factor of 1.25 gives "125%"; the int cast truncates, so 1.255 also
                    // gives 125%. If anything here throws, the banner stays an empty string.
                    m_sStartupInfo = Environment.NewLine + "*-*-*-*-*-*-*-*-*-*-*-*-*-*-*-*-*-*-*-*-*-" + Environment.NewLine +
                        "Entry assembly: " + assemblyName.Name + Environment.NewLine +
                        "File version  : " + assemblyName.Version.ToString() +
                        $"{Environment.NewLine}OS            : {Environment.OSVersion}, {OSFriendlyNameHelper.FriendlyName}" +
                        GetSensitiveInformation() +
                        $"{Environment.NewLine}DPI scaling   : {(int)(DpiHelper.GetScaleFactor(false) * 100)}%" +
                        Environment.NewLine + "*-*-*-*-*-*-*-*-*-*-*-*-*-*-*-*-*-*-*-*-*-\n"; // no NewLine here, because it would be logged with the pattern, that includes the TIMESTAMP!
                }
            }
            catch
            {
                // ignore all errors from get line info
            }
        }

        private static string GetSensitiveInformation()
        {
            return
                Environment.NewLine + "Workstation   : " + Environment.MachineName +
                Environment.NewLine + "User name     : " + Environment.UserDomainName + @"\" + Environment.UserName;
        }
        #endregion constructor

        #region public -------------------------------------------------

        internal static void Log(string message)
        {
            if (ModuleLogger != null)
            {
                // Info is checked before the banner is emitted, so with Info off neither the
                // banner nor the message is written and the flag stays unset.
                if (ModuleLogger.IsInfoEnabled == true)
                {
                    innerLogStartupInfo();
                    innerLogInfo(message);
                }
            }
        }

        internal static void LogC(string message, [CallerMemberName] string functionName = "")
        {
            if (ModuleLogger != null)
            {
                if (ModuleLogger.IsInfoEnabled == true)
                {
                    innerLogStartupInfo();
                    // CallerMemberName fills functionName with the calling member, so
                    // LogC("saved") inside Save writes "Save - saved".
                    innerLogInfo(functionName + " - " + message);
                }
            }
        }

        internal static void LogCBegin([CallerMemberName] string functionName = "")
        {
            if (ModuleLogger != null)
            {
                if (ModuleLogger.IsInfoEnabled == true)
                {
                    innerLogStartupInfo();
                    innerLogInfo(functionName + " - BEGIN");
                }
            }
        }

        internal static void LogCEnd([CallerMemberName] string functionName = "")
        {
            if (ModuleLogger != null)
            {
                if (ModuleLogger.IsInfoEnabled == true)
                {
                    innerLogStartupInfo();
                    innerLogInfo(functionName + " - END");
                }
            }
        }

        /// <summary>
        /// Returns its argument unchanged so a return expression can be wrapped. Inside GetCount
        /// with count 3, return LogCWithReturnValuePrefix(count) logs "GetCount return value: 3"
        /// and returns 3.
        /// </summary>
        internal static T LogCWithReturnValuePrefix<T>(T message, [CallerMemberName] string functionName = "")
        {
            if (ModuleLogger != null)
            {
                if (ModuleLogger.IsInfoEnabled == true)
                {
                    innerLogStartupInfo();
                    innerLogInfo(string.Format("{0} return value: {1}", functionName, message));
                }
            }
            return message;
        }

        /// <summary>
        /// Same text as LogCWithReturnValuePrefix but at Debug level, and it returns nothing.
        /// </summary>
        internal static void LogDebugCWithReturnValuePrefix<T>(T message, [CallerMemberName] string functionName = "")
        {
            if (ModuleLogger != null)
            {
                if (ModuleLogger.IsDebugEnabled == true)
                {
                    innerLogStartupInfo();
                    innerLogDebug(string.Format("{0} return value: {1}", functionName, message));
                }
            }
        }

        private static void innerLogStartupInfo()
        {
            // StartupTimeLogFlag is shared state: once any caller sets it, no later call writes
            // the banner again.
            if (StartupTimeLogFlag.AssemblyInfoHasBeenLogged == true)
            {
                return;
            }

            StartupTimeLogFlag.AssemblyInfoHasBeenLogged = true;
            if (ModuleLogger != null)
            {
                // Written at Fatal level whichever level triggered it; an empty string is written
                // if building the banner failed.
                ModuleLogger.Fatal(m_sStartupInfo);
            }
        }

        private static void innerLogInfo(string message)
        {
            if (ModuleLogger != null)
            {
                ModuleLogger.Info(message);
            }
        }

        private static void innerLogDebug(string message)
        {
            if (ModuleLogger != null)
            {
                ModuleLogger.Debug(message);
            }
        }

        /// <summary>
        /// Gated by IsUsageLogEnabled rather than a level, and written through UsageLog.
        /// </summary>
        internal static void LogUsage(string message)
        {
            if (ModuleLogger != null)
            {
                if (ModuleLogger.IsUsageLogEnabled)
                {
                    innerLogStartupInfo();
                    ModuleLogger.UsageLog(message);
                }
            }
        }

        /// <summary>
        /// True only when a module logger exists and Info is enabled; the Debug, Warn and Error
        /// settings are not consulted.
        /// </summary>
        internal static bool IsLogEnabled()
        {
            if (ModuleLogger == null)
            {
                return false;
            }

            if (ModuleLogger.IsInfoEnabled == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Unlike the other level writers, this one does not emit the startup banner first.
        /// </summary>
        internal static void LogWarning(string message)
        {
            if (ModuleLogger != null)
            {
                if (ModuleLogger.IsWarnEnabled)
                {
                    ModuleLogger.Warn(message);
                }
            }
        }

        internal static void LogErrorC(Exception exception, [CallerMemberName] string functionName = "")
        {
            // A null exception logs "<no error message provided>" with no exception text, because
            // the second error line is written only for a non-null exception.
            LogErrorC(exception?.Message ?? "<no error message provided>", exception, functionName);
        }

        internal static void LogErrorC(string message, Exception exception = null, [CallerMemberName] string functionName = "")
        {
            if (ModuleLogger != null)
            {
                if (ModuleLogger.IsErrorEnabled == true)
                {
                    innerLogStartupInfo();
                    // An exception produces two error entries: the prefixed message, then
                    // ExceptionManager's text for the exception.
                    ModuleLogger.Error(functionName + " - " + message);

                    if (exception != null)
                    {
                        ModuleLogger.Error(ExceptionManager.ExceptionString(exception));
                    }
                }
            }
            else
            {
                // Without a module logger the message goes to Logger.LogError instead;
                // functionName and exception are not passed on.
                Logger.LogError(message);
            }
        }

        internal static void LogError(string message, Exception exception = null)
        {
            if (ModuleLogger != null)
            {
                if (ModuleLogger.IsErrorEnabled == true)
                {
                    innerLogStartupInfo();
                    ModuleLogger.Error(message);

                    if (exception != null)
                    {
                        ModuleLogger.Error(ExceptionManager.ExceptionString(exception));
                    }
                }
            }
            else
            {
                Logger.LogError(message);
            }
        }

        internal static bool IsLogErrorEnabled()
        {
            if (ModuleLogger == null)
            {
                return false;
            }

            if (ModuleLogger.IsErrorEnabled == false)
            {
                return false;
            }

            return true;
        }

        internal static void LogError(Exception ex)
        {
            if (ModuleLogger != null)
            {
                if (ModuleLogger.IsErrorEnabled == true)
                {
                    innerLogStartupInfo();
                    ModuleLogger.Error(ExceptionManager.ExceptionString(ex));
                }
            }
            else
            {
                Logger.LogError(ex);
            }
        }

        internal static void LogEnter(string ClassName, string functionName, string argumentFormat, params object[] args)
        {
            // Arguments are formatted only when Debug is enabled, so disabled tracing costs no
            // string.Format.
            if ((ModuleLogger != null) && (ModuleLogger.IsDebugEnabled == true))
            {
                innerLogStartupInfo();
                string sFormattedArguments = "";
                try
                {
                    // A format with more placeholders than args throws. The error goes to the
                    // console and the call is logged with empty parentheses.
                    sFormattedArguments = string.Format(argumentFormat ?? "", args);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
                try
                {
                    ModuleLogger.Debug(ClassName + "." + functionName + "(" + sFormattedArguments + ")");
                }
                catch { } // swallow all trace exceptions
            }
        }

        internal static void LogEnterC(string loggedParameterInfo = "", 
            string ClassName = "", [CallerMemberName] string functionName = "")
        {
            if ((ModuleLogger != null) && (ModuleLogger.IsDebugEnabled == true))
            {
                innerLogStartupInfo();
                try
                {
                    // loggedParameterInfo is written as given, with no formatting:
                    // LogEnterC("id=4", "Store") called from Load writes "Store.Load(id=4)".
                    ModuleLogger.Debug(ClassName + "." + functionName + "(" + loggedParameterInfo + ")");
                }
                catch { } // swallow all trace exceptions
            }
        }

        internal static void LogEnter(string ClassName, string functionName)
        {
            if ((ModuleLogger != null) && (ModuleLogger.IsDebugEnabled == true))
            {
                innerLogStartupInfo();
                ModuleLogger.Debug(ClassName + "." + functionName + "()");
            }
        }

        /// <summary>
        /// Writes the same Class.Method(args) shape as LogEnter; with the default null format the
        /// line ends in "()".
        /// </summary>
        internal static void LogReturn(string ClassName, string functionName, string argumentFormat = null, params object[] args)
        {
            if ((ModuleLogger != null) && (ModuleLogger.IsDebugEnabled == true))
            {
                innerLogStartupInfo();
                try
                {
                    string sFormattedArguments = "";
                    try
                    {
                        sFormattedArguments = string.Format(argumentFormat ?? "", args);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.ToString());
                    }
                    ModuleLogger.Debug(ClassName + "." + functionName + "(" + sFormattedArguments + ")");
                }
                catch { } // swallow all trace exceptions
            }
        }

        internal static void LogDebug(string format, params object[] args)
        {
            if ((ModuleLogger != null) && (ModuleLogger.IsDebugEnabled == true))
            {
                innerLogStartupInfo();
                // A call with no arguments is logged verbatim, so braces in a plain message are
                // not taken as format items.
                if (args.Length > 0)
                {
                    ModuleLogger.Debug(string.Format(format, args));
                }
                else
                {
                    ModuleLogger.Debug(format);
                }
            }
        }

        internal static void LogDebug(Exception ex)
        {
            if ((ModuleLogger != null) && (ModuleLogger.IsDebugEnabled == true))
            {
                innerLogStartupInfo();
                ModuleLogger.Debug(ExceptionManager.ExceptionString(ex));
            }
        }

        /// <summary>
        /// Passes the exception to ExceptionManager.Publish whether or not a module logger exists
        /// or any level is enabled.
        /// </summary>
        internal static void PublishException(Exception exception)
        {
            ExceptionManager.Publish(exception);
        }
        #endregion public

    }
    #endregion class Trace
}
