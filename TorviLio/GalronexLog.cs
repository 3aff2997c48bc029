/*
 * Provides a process-wide logger that filters messages by severity and appends them to a daily
 * text file under a Logs folder in the working directory, echoing each one to the debugger and the
 * console. GalronexLog is created once by its static constructor, and every Log call reads the
 * shared minimum level and cached folder path. LogException breaks an exception into several FATAL
 * entries, using the Extensions helpers to join the messages of the inner-exception chain.
 * QueueData is a plain settable record, and LoggingLevel names the levels.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace TorviLio
{
    public sealed class GalronexLog
    {
        
        /// <summary>
        /// Runs once, on first use of the type, so Instance is set before any caller can read it.
        /// </summary>
        static GalronexLog()
        {
            Instance = new GalronexLog();
        }
        public DateTime MinDate = new DateTime(1900, 1, 1);
        private string _logPath = string.Empty;
        /// <summary>
        /// Zero is not a named LoggingLevel, so GetSeverity gives it 0 and every message passes the
        /// filter until SetLogLevel is called.
        /// </summary>
        private LoggingLevel _logLevel = default(LoggingLevel);
        /// <summary>
        /// This runs after the field initializers, so the start message is checked against level 0
        /// and is always written.
        /// </summary>
        GalronexLog()
        {
            Log("GalronexLog Processor started", LoggingLevel.INFO);
        }

        public static GalronexLog Instance { get; }

        public string GetWorkingPath()
        {
            return Directory.GetCurrentDirectory();
        }

        public void SetLogLevel(LoggingLevel level)
        {
            _logLevel = level;
        }

        public string GetLogsPath()
        {
            var wp = GetWorkingPath();
            var logPath = Path.Combine(wp, "Logs");
            return logPath;
        }

        public LoggingLevel GetLogLevel()
        {
            return _logLevel;
        }

        /// <summary>
        /// A file write failure is caught and reported to the debugger and console, so this method
        /// does not throw for I/O errors.
        /// </summary>
        public void Log(string message, LoggingLevel level = LoggingLevel.INFO)
        {
            // Severities are compared, not enum values: with the level set to WARNING (3), an INFO
            // message (2) is dropped.
            if (GetSeverity(level) < GetSeverity(_logLevel))
                return;
            if (string.IsNullOrEmpty(_logPath))
                _logPath = GetLogsPath();
            message = $"[{GetLogLevelString(level)}] {message}";
            string line;
            try
            {
                Directory.CreateDirectory(_logPath);
                var fileName = $"{DateTime.Now:yyyyMMdd}_log.txt";
                var fullFileName = Path.Combine(_logPath, fileName);
                using (var sw = File.AppendText(fullFileName))
                {
                    // The level appears twice, for example "WARNING: <now>: [WARNING] disk low".
                    line = $"{GetLogLevelString(level)}: {DateTime.Now}: {message}";
                    sw.WriteLine(line);
                }
                System.Diagnostics.Debug.WriteLine($"{DateTime.Now}: {message}");
                Console.WriteLine($"{DateTime.Now}: {message}");
            }
            catch (Exception e)
            {
                var exceptionMessage = $"Error Writing to log file. {e.Message}: Message: {message}";
                System.Diagnostics.Debug.WriteLine("{0}: {1}", "GalronexLab", exceptionMessage);
                Console.WriteLine("{0}: {1}", "GalronexLab", exceptionMessage);
            }
        }

        /// <summary>
        /// The enum's numbers run opposite to importance, so this maps them to ascending severity
        /// from DEBUG 1 to FATAL 5; unnamed values get 0.
        /// </summary>
        private static int GetSeverity(LoggingLevel level)
        {
            switch (level)
            {
                case LoggingLevel.DEBUG:
                    return 1;
                case LoggingLevel.INFO:
                    return 2;
                case LoggingLevel.WARNING:
                    return 3;
                case LoggingLevel.ERROR:
                    return 4;
                case LoggingLevel.FATAL:
                    return 5;
                default:
                    return 0;
            }
        }

        public string GetLogLevelString(LoggingLevel level)
        {
            switch (level)
            {
                case LoggingLevel.INFO:
                    return "INFO";
                case LoggingLevel.WARNING:
                    return "WARNING";
                case LoggingLevel.ERROR:
                    return "ERROR";
                case LoggingLevel.FATAL:
                    return "FATAL";
                // Covers DEBUG and any unnamed value, including the default level 0.
                default:
                    return "DEBUG";
            }
        }

        public string GetLogLevelString()
        {
            return GetLogLevelString(_logLevel);
        }
        /// <summary>
        /// Writes five separate FATAL entries, each passing through Log's filtering and file
        /// handling.
        /// </summary>
        public void LogException(string action, Exception e)
        {
            Log($"Exception was thrown while executing action {action}", LoggingLevel.FATAL);
            Log($"Exception type: {e.GetType()}", LoggingLevel.FATAL);
            Log("Exception Message: " + e.GetAllMessages(), LoggingLevel.FATAL);
            Log(e.ToString(), LoggingLevel.FATAL);
            Log("StackTrace: " + e.StackTrace, LoggingLevel.FATAL);
        }
    }

    public static class Extensions
    {
        /// <summary>
        /// Yields source first, then each nextItem result, stopping at the first item for which
        /// canContinue is false; that item is not yielded.
        /// </summary>
        static IEnumerable<TSource> FromHierarchy<TSource>(this TSource source, Func<TSource, TSource> nextItem, Func<TSource, bool> canContinue)
        {
            for (var current = source; canContinue(current); current = nextItem(current))
            {
                yield return current;
            }
        }

        static IEnumerable<TSource> FromHierarchy<TSource>(this TSource source, Func<TSource, TSource> nextItem) where TSource : class
        {
            return FromHierarchy(source, nextItem, s => s != null);
        }

        /// <summary>
        /// For an exception with one inner exception this returns two messages, outer then inner,
        /// separated by a newline.
        /// </summary>
        public static string GetAllMessages(this Exception exception)
        {
            var messages = exception.FromHierarchy(ex => ex.InnerException)
                                    .Select(ex => ex.Message);

            return String.Join(Environment.NewLine, messages);
        }
    }

    public class QueueData
    {
        public int CaseNumber { get; set; }
        public string ClientName { get; set; }
        public string ClientEmail { get; set; }
        public string LogoFilePath { get; set; }
        public string LogoFileName { get; set; }

        public QueueData()
        {
        }
    }

    /// <summary>
    /// The aliases share values with INFO, WARNING and DEBUG, so they filter and print exactly as
    /// those levels do.
    /// </summary>
    public enum LoggingLevel
    {
        INFO = 5,
        WARNING = 4,
        ERROR = 3,
        FATAL = 2,
        DEBUG = 1,
        Info = INFO,
        Warn = WARNING,
        Verbose = DEBUG
    }
}
