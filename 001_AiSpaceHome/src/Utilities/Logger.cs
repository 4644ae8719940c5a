/*
 * Rolling file logger built on System.Diagnostics.Trace, writing to a Logs folder under local app
 * data. The static constructor creates the folder, picks the next file number from existing logs,
 * opens a fresh file, prunes expired files and registers a close on process exit. Each Log call
 * writes one formatted line under a lock and then switches to a new file once the current one
 * reaches 1 MB. The file number is shared state: it continues from the highest existing file and
 * is incremented every time a file name is produced.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace AiSpaceHome.Utilities
{
    public static class Logger
    {
        private static TextWriterTraceListener s_currentTraceListener;
        /// <summary>
        /// 1024 * 1024 = 1,048,576 bytes per file before rollover.
        /// </summary>
        private static readonly long MAX_LOG_FILE_SIZE_BYTES = 1024 * 1024;
        private static readonly string s_logDirectory = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "alririo", "ai-space-home/Logs");
        /// <summary>
        /// {0} is the yyMMdd date and {1} the running file number; number 3 gives a name ending
        /// "_3.log".
        /// </summary>
        private static readonly string s_logFileNamePattern = "ASH_{0}_{1}.log";
        private static readonly object s_lockObject = new object();
        /// <summary>
        /// The next number to hand out; GetNextLogFilePath post-increments it.
        /// </summary>
        private static int s_currentLogFileNum = 0;

        /// <summary>
        /// The initializer runs before the static constructor body, so startup cleanup always uses
        /// the default 7 days; a later value only affects ForceCleanupOldLogs.
        /// </summary>
        public static TimeSpan LogRetentionTime { get; set; } = TimeSpan.FromDays(7);

        /// <summary>
        /// If the log folder cannot be created, the exception escapes the static constructor and
        /// any use of Logger fails with TypeInitializationException.
        /// </summary>
        static Logger()
        {
            InitializeLogger();
        }

        private static void InitializeLogger()
        {
            EnsureLogDirectoryExists();
            // The number comes from the files already there, so a run does not reopen file 0.
            UpdateCurrentLogFileNum();
            CreateOrUseExistingLogFile();
            CleanupOldLogs();
            // Closing the listener on process exit releases the open log file.
            AppDomain.CurrentDomain.ProcessExit += (sender, e) =>
            {
                Trace.Flush();
                s_currentTraceListener?.Close();
            };
        }

        /// <summary>
        /// At startup no listener exists yet, so this always opens a new file rather than appending
        /// to an earlier one.
        /// </summary>
        private static void CreateOrUseExistingLogFile()
        {
            if (ShouldCreateNewLogFile())
            {
                SetupNewLogFile();
                return;
            }
        }

        private static bool ShouldCreateNewLogFile()
        {
            // A missing listener or a writer that is not a StreamWriter counts as needing a new
            // file.
            if (!(s_currentTraceListener?.Writer is StreamWriter streamWriter))
            {
                return true;
            }

            try
            {
                var fileInfo = new FileInfo(((FileStream)streamWriter.BaseStream).Name);

                // A file created on an earlier day or already at the size limit also forces a new
                // file.
                if (fileInfo.CreationTime.Date != DateTime.Now.Date)
                {
                    return true;
                }

                if (fileInfo.Length >= MAX_LOG_FILE_SIZE_BYTES)
                {
                    return true;
                }

                return false;
            }
            catch (ObjectDisposedException)
            {
                return true;
            }
        }

        private static void EnsureLogDirectoryExists()
        {
            if (Directory.Exists(s_logDirectory)) return;

            try
            {
                Directory.CreateDirectory(s_logDirectory);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to create log directory: " + ex.Message);
                throw new InvalidOperationException("Unable to create log directory", ex);
            }
        }

        private static void UpdateCurrentLogFileNum()
        {
            // Matches "ASH_*_*.log", newest creation first, ties broken by the larger trailing
            // number; a matching name whose last segment is not an integer makes int.Parse throw,
            // and nothing here catches it.
            var txtFilesOrderedByCreationTime = Directory.GetFiles(s_logDirectory, string.Format(s_logFileNamePattern, "*", "*"))
                .Select(f => new FileInfo(f))
                .OrderByDescending(f => f.CreationTime)
                .ThenByDescending(f => int.Parse(Path.GetFileNameWithoutExtension(f.Name).Split('_').Last()))
                .ToList();

            if (txtFilesOrderedByCreationTime.Any())
            {
                // If the newest file ends in "_4", logging resumes at 5; the number does not
                // restart when the date part changes.
                s_currentLogFileNum = int.Parse(Path.GetFileNameWithoutExtension(txtFilesOrderedByCreationTime.First().Name).Split('_').Last()) + 1;
            }
            else
            {
                // An empty folder starts numbering at 1.
                s_currentLogFileNum = 1;
            }
        }

        private static string GetNextLogFilePath()
        {
            var todayDateStr = DateTime.Now.ToString("yyMMdd");
            string result = Path.Combine(s_logDirectory, string.Format(s_logFileNamePattern, todayDateStr, s_currentLogFileNum));
            s_currentLogFileNum++;
            return result;
        }

        private static void CleanupOldLogs()
        {
            try
            {
                var currentTime = DateTime.Now;
                var logDirectory = new DirectoryInfo(s_logDirectory);
                // Only files older than LogRetentionTime are candidates, sorted oldest first.
                var logFiles = logDirectory.GetFiles("ASH_*.log")

                    .Where(f => currentTime - f.CreationTime > LogRetentionTime)
                    .OrderBy(f => f.CreationTime)
                    .ToList();

                if (logFiles.Any())
                {
                    var latestFileCreationTime = logFiles.Last().CreationTime;
                    // Deletes only the expired files at least one day older than the newest
                    // expired one: with expired files 10, 9 and 8.5 days old, the cutoff is 9.5
                    // days ago, so only the 10-day file goes.
                    var deletionCutoff = latestFileCreationTime.AddDays(-1);
                    foreach (var file in logFiles.Where(f => f.CreationTime <= deletionCutoff))
                    {
                        file.Delete();
                        Console.WriteLine("Deleted old log file: " + file.Name);
                    }
                }
            }
            catch (Exception ex)
            {
                // Cleanup errors are printed and swallowed so logging setup continues.
                Console.WriteLine("Error during log cleanup: " + ex.Message);
            }
        }

        private static void SetupNewLogFile()
        {
            // The path is taken first, which consumes a file number even if opening the listener
            // later fails.
            string logFilePath = GetNextLogFilePath();

            if (s_currentTraceListener != null)
            {
                Trace.Listeners.Remove(s_currentTraceListener);
                s_currentTraceListener.Close();
            }

            s_currentTraceListener = new TextWriterTraceListener(logFilePath);
            // Clearing all listeners leaves this file as the only Trace output; AutoFlush writes
            // each line through at once, so the size check in CheckLogFileSize sees it.
            Trace.Listeners.Clear();
            Trace.Listeners.Add(s_currentTraceListener);
            Trace.AutoFlush = true;
        }

        /// <summary>
        /// Caller attributes fill in member, file and line; a line looks like "timestamp
        /// [File.cs][Member:42] tag message".
        /// </summary>
        public static void Log(string tag, string message,
            [CallerMemberName] string memberName = "",
            [CallerFilePath] string sourceFilePath = "",
            [CallerLineNumber] int sourceLineNumber = 0)
        {
            lock (s_lockObject)
            {
                Trace.WriteLine(string.Format("{0:yyyy-MM-dd-HH:mm:ss} [{1}][{2}:{3}] {4} {5}",
                    DateTime.Now, Path.GetFileName(sourceFilePath), memberName, sourceLineNumber, tag, message));

                // The size check runs after the write, so a file can pass 1 MB by the last line
                // written to it.
                CheckLogFileSize();
            }
        }

        private static void CheckLogFileSize()
        {
            // Only size is checked here; the day check in ShouldCreateNewLogFile runs only at
            // startup, so a long-running process keeps one file across midnight until it fills.
            if (s_currentTraceListener?.Writer is StreamWriter streamWriter)
            {
                try
                {
                    if (streamWriter.BaseStream?.Length >= MAX_LOG_FILE_SIZE_BYTES)
                    {
                        SetupNewLogFile();
                    }
                }
                catch (ObjectDisposedException)
                {
                    // A disposed stream is treated like a full one and replaced with a new file.
                    SetupNewLogFile();
                }
            }
            else
            {
                SetupNewLogFile();
            }
        }

        public static void LogInfo(string tag, string message,
            [CallerMemberName] string memberName = "",
            [CallerFilePath] string sourceFilePath = "",
            [CallerLineNumber] int sourceLineNumber = 0)
        {
            // A null tag is logged as an empty string.
            Log(tag ?? "", message, memberName, sourceFilePath, sourceLineNumber);
        }

        public static void LogError(string tag, string message,
            [CallerMemberName] string memberName = "",
            [CallerFilePath] string sourceFilePath = "",
            [CallerLineNumber] int sourceLineNumber = 0)
        {
            // Errors reuse Log with an "ERROR-" tag prefix so they can be searched for in the
            // file.
            Log($"ERROR-{tag}", message, memberName, sourceFilePath, sourceLineNumber);
        }
        public static void LogException(string tag, System.Exception ex,
            [CallerMemberName] string memberName = "",
            [CallerFilePath] string sourceFilePath = "",
            [CallerLineNumber] int sourceLineNumber = 0)
        {
            // Writes two lines, type and message, then the stack trace, which is empty for an
            // exception that was never thrown; a null ex throws.
            Log($"EXCEPTION-{tag}", $"{ex.GetType().Name}, Message: {ex.Message}",
                memberName, sourceFilePath, sourceLineNumber);
            Log($"EXCEPTION-{tag}", $"StackTrace: {ex.StackTrace}",
                memberName, sourceFilePath, sourceLineNumber);
        }
        /// <summary>
        /// Runs the same pruning as startup, but with whatever LogRetentionTime is now set to.
        /// </summary>
        public static void ForceCleanupOldLogs()
        {
            CleanupOldLogs();
        }
    }
}
