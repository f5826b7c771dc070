using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Ixvevo.PrintScanDoctor.Issues.Utils
{
    /// <summary>
    /// Writes timestamped lines, each naming the calling method, to one log file in the temp folder.
    /// Entry, exit and info lines are written only while VerboseEnabled; errors and exceptions always.
    /// </summary>
    public static class LoggerUtil
    {
        /// <summary>
        /// Key of Exception.Data under which AddErrorContext stores its context; CommonUtil reads it back.
        /// </summary>
        private const string InternalErrorKey = "internalErrorDescription";

        private static readonly object _lock = new object();

        private static readonly string _logFilePath = Path.Combine(Path.GetTempPath(), "Ixvevo.PrintScanDoctor.log");

        /// <summary>
        /// Gets or sets a value indicating whether entry, exit and info lines are written.
        /// </summary>
        public static bool VerboseEnabled { get; set; }

        public static void LogEntry(string message = null, char separator = '-', [CallerMemberName] string method = null, [CallerFilePath] string file = null)
        {
            Verbose(new string(separator, 3) + "> Entry " + message, method, file);
        }

        public static void LogEntry(char separator, [CallerMemberName] string method = null, [CallerFilePath] string file = null)
        {
            Verbose(new string(separator, 3) + "> Entry", method, file);
        }

        public static void LogExit(string message = null, [CallerMemberName] string method = null, [CallerFilePath] string file = null)
        {
            Verbose("<--- Exit " + message, method, file);
        }

        public static void LogExit(char separator, [CallerMemberName] string method = null, [CallerFilePath] string file = null)
        {
            Verbose("<" + new string(separator, 3) + " Exit", method, file);
        }

        public static void LogInfo(string message, [CallerMemberName] string methodName = null, [CallerFilePath] string file = null)
        {
            Verbose(message, methodName, file);
        }

        /// <summary>
        /// Writes each line of the text as its own log line.
        /// </summary>
        public static void LogMultiLineInfo(string text, [CallerMemberName] string method = null, [CallerFilePath] string file = null)
        {
            foreach (string line in (text ?? string.Empty).Split('\n'))
            {
                Verbose(line.TrimEnd('\r'), method, file);
            }
        }

        public static void LogError(string message, [CallerMemberName] string method = null, [CallerFilePath] string file = null)
        {
            Write("ERROR " + message, method, file);
        }

        public static void LogException(Exception e, string message = null, [CallerMemberName] string method = null, [CallerFilePath] string file = null)
        {
            Write("EXCEPTION " + message + " " + e, method, file);
        }

        /// <summary>
        /// Stores the context (the calling method's name by default) in the exception's Data, in front of
        /// any context stored by an inner caller, and returns the exception to throw or pass on.
        /// </summary>
        public static Exception AddErrorContext(this Exception e, [CallerMemberName] string context = null, [CallerFilePath] string file = null)
        {
            string inner = e.Data[InternalErrorKey] as string;
            e.Data[InternalErrorKey] = string.IsNullOrEmpty(inner) ? context : context + ">" + inner;
            LogException(e, null, context, file);
            return e;
        }

        private static void Verbose(string text, string method, string file)
        {
            if (VerboseEnabled)
            {
                Write(text, method, file);
            }
        }

        private static void Write(string text, string method, string file)
        {
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}.{3}: {4}{5}", DateTime.Now,
                Environment.CurrentManagedThreadId, Path.GetFileNameWithoutExtension(file), method, text, Environment.NewLine);
            try
            {
                lock (_lock)
                {
                    File.AppendAllText(_logFilePath, line);
                }
            }
            catch (Exception)
            {
                // Logging must never make the caller fail.
            }
        }
    }
}
