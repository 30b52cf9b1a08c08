/*
 * Turns an exception chain into text for the log: ExceptionString walks from the outer exception
 * down through each InnerException, and Publish hands the exception to Logger, which formats it
 * with ExceptionString and writes it as an error to the fixed fallback logger.
 */
using System;
using System.Text;
using Zentevik.GALNENIA.SpeechExec.Internal.Logging;

namespace Zentevik.GALNENIA.SpeechExec.Internal.ExceptionManagement
{
    public static class ExceptionManager
    {
        /// <summary>
        /// The exception and each inner exception: type, message and stack trace.
        /// </summary>
        public static string ExceptionString(Exception exception)
        {
            var text = new StringBuilder();
            for (var current = exception; current != null; current = current.InnerException)
            {
                // The marker goes only between entries, because the builder is empty only for the
                // outermost exception; a chain of two gives one marker line, and a null exception
                // gives an empty string.
                if (text.Length > 0)
                {
                    text.AppendLine("--- Inner exception ---");
                }
                text.AppendLine(current.GetType().FullName + ": " + current.Message);
                text.AppendLine(current.StackTrace);
            }
            return text.ToString();
        }

        public static void Publish(Exception exception)
        {
            Logger.LogError(exception);
        }
    }
}
