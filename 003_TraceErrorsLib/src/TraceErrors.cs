using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.IO;

namespace TraceErrorsLib
{
    public static class TraceErrors
    {
        // logs naming
        private static readonly string LOGS_FOLDER = "Logs";
        private static readonly string CURRENT_LOG_FILE_NAME = "Log.txt";
        private static readonly string OLD_LOG_FILE_NAME = "LogOld.txt";
        private static readonly string OLDEST_LOG_FILE_NAME = "LogOldest.txt";

        // logs file info
        private static readonly uint MAX_LOG_FILE_SIZE = 1000000;
        private static StreamWriter fileWriter;
        /// <summary>
        /// Counts characters written since startup or the last rotation, not bytes. It starts at 0
        /// even when an existing file is appended to, so an already large file is only noticed at
        /// the first flush past the limit.
        /// </summary>
        private static long curLog_fileSize = 0;

        // static constructor
        static TraceErrors()
        {
            // Any failure is swallowed. Listeners keep whatever state they had when the failing
            // step ran, and logging then goes only to the listeners still registered.
            try
            {
                // define logs path being <temp>/<LOGS_FOLDER>/<process_name>_<file_name>
                string processName = Process.GetCurrentProcess().ProcessName;
                string tempPath = Path.GetTempPath();
                // The resulting path is <temp>\Logs\<process name>_Log.txt, so each process name
                // gets its own log file.
                string logFile = Path.Combine(tempPath, string.Format("{0}\\{1}_{2}", LOGS_FOLDER, processName, CURRENT_LOG_FILE_NAME));

                // check if this is first run
                if (!File.Exists(logFile))
                {
                    string logsDirectory = Path.Combine(tempPath, LOGS_FOLDER);

                    // check if Logs folder isnt created or if it misses
                    if (!Directory.Exists(logsDirectory))
                    {
                        Directory.CreateDirectory(logsDirectory);
                    }
                }

                // create and assign writer
                fileWriter = new StreamWriter(File.Open(logFile, FileMode.Append, FileAccess.Write, FileShare.Read));
                // FileShare.Read lets other programs read the log while this process is writing to
                // it.
                TextWriterTraceListener listener = new TextWriterTraceListener(fileWriter);

                // assign default trace output
                Trace.AutoFlush = false;
                Trace.IndentSize = 4;
                // Clearing removes the default listener, so trace output goes only to the log
                // file.
                Trace.Listeners.Clear();
                Trace.Listeners.Add(listener);
            }
            catch (Exception) { }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string Prepare_LogLine(string message)
        {
            // prepare time
            DateTime time = DateTime.Now;
            // Day, month and second are padded to two digits and milliseconds to three, giving
            // day.month.year hour:minute:second.millis.
            string time_string = string.Format("{0:d02}.{1:d02}.{2} {3:d02}:{4:d02}:{5:d02}.{6:d03}", time.Day, time.Month, time.Year, time.Hour, time.Minute, time.Second, time.Millisecond);

            // prepare trace
            StackTrace logTrace = new StackTrace(0, true);

            // Frame 0 is this method and frame 1 the Log method that called it, so frame 2 is
            // the caller being logged.
            StackFrame logFrame = logTrace.GetFrame(2);
            string fileName = Path.GetFileName(logFrame.GetFileName());
            int fileLine = logFrame.GetFileLineNumber();
            string fileMethod = logFrame.GetMethod().Name;

            // format output message
            string formatedMessage;
            // GetFileLineNumber returns 0 when no symbol information exists, so the location is
            // written as N/A.
            if (fileLine == 0)
                formatedMessage = string.Format("{0}\tN/A\t{1}", time_string, message);
            else
                formatedMessage = string.Format("{0}\t{1} - {2}:line {3}\t{4}", time_string, fileName, fileMethod, fileLine, message);

            // terminate
            return formatedMessage + Environment.NewLine;
        }

        /// <summary>
        /// Creates and inserts entry to log. 
        /// 
        /// Output is buffered and reaches the log file only after LogF or FlushLog is called.
        /// </summary>
        /// <param name="message">inserted message</param>
        public static void Log(string message)
        {
            // format line
            string formated_message = Prepare_LogLine(message);

            // write to log file
            if (!string.IsNullOrEmpty(formated_message))
            {
                // calculate file size
                curLog_fileSize += formated_message.Length;

                // Text goes to whatever listeners are registered. After the constructor succeeds,
                // that is only the log file.
                Trace.Write(formated_message);
            }
        }

        /// <summary>
        /// Creates and inserts ERROR entry to log. 
        /// 
        /// Message will be marked as error.
        /// Output is buffered and reaches the log file only after LogF or FlushLog is called.
        /// </summary>
        /// <param name="message">inserted message</param>
        public static void LogE(string message)
        {
            // format line
            string formated_message = Prepare_LogLine(message);

            // write to log file
            if (!string.IsNullOrEmpty(formated_message))
            {
                // The prefix is added before the size is counted, so its characters are included
                // in the rotation estimate.
                formated_message = formated_message.Insert(0,"ERROR! ");

                // calculate file size
                curLog_fileSize += formated_message.Length;

                Trace.Write(formated_message);
            }
        }

        /// <summary>
        /// Creates and inserts WARNING to log. 
        /// 
        /// Message will be marked as warning.
        /// Output is buffered and reaches the log file only after LogF or FlushLog is called.
        /// </summary>
        /// <param name="message">inserted message</param>
        public static void LogW(string message)
        {
            // format line
            string formated_message = Prepare_LogLine(message);

            // write to log file
            if (!string.IsNullOrEmpty(formated_message))
            {
                formated_message = formated_message.Insert(0, "WARN. ");

                // calculate file size
                curLog_fileSize += formated_message.Length;

                Trace.Write(formated_message);
            }
        }

        /// <summary>
        /// Creates and inserts FORCED message to log.
        /// 
        /// Writes the message and flushes all pending messages to the log file.
        /// </summary>
        /// <param name="message">inserted message</param>
        public static void LogF(string message)
        {
            // format line
            string formated_message = Prepare_LogLine(message);

            // write to log file
            if (!string.IsNullOrEmpty(formated_message))
            {
                // calculate file size
                curLog_fileSize += formated_message.Length;

                Trace.Write(formated_message);

                // Flushing here writes out this entry and all earlier buffered ones, and may
                // trigger rotation.
                FlushLog();
            }
        }

        /// <summary>
        /// Flush log manually. 
        /// 
        /// Writes all pending messages and rotates the log files when the size limit is exceeded.
        /// </summary>
        public static void FlushLog()
        {
            // flush log file
            Trace.Flush();

            // check if log is greater than limit
            if (curLog_fileSize > MAX_LOG_FILE_SIZE)
            {
                // InitLogs re-reads the real file size, so rotation only happens if the file on
                // disk has reached the limit, not just the in-memory estimate.
                InitLogs();
            }
        }

        // initialize log files
        private static void InitLogs()
        { 
            try
            {
                // Define logs path being <temp>/<LOGS_FOLDER>/<process_name>_<file_name>.
                string processName = Process.GetCurrentProcess().ProcessName;
                string tempPath = Path.GetTempPath();
                string logFile = Path.Combine(tempPath, string.Format("{0}\\{1}_{2}", LOGS_FOLDER, processName, CURRENT_LOG_FILE_NAME));

                // check if log file exists
                if (File.Exists(logFile))
                {
                    // Check actual logfile size.
                    FileInfo info = new FileInfo(logFile);
                    // The on-disk length replaces the character estimate. If the file is still
                    // under 1000000 bytes, the same writer is kept and counting continues from
                    // this real size.
                    curLog_fileSize = info.Length;

                    // keep file while it is below the limit
                    if (curLog_fileSize < MAX_LOG_FILE_SIZE)
                        return;
                }

                // close current stream
                if (fileWriter != null)
                {
                    // The writer must be closed first, because the current file cannot be renamed
                    // while this process holds it open.
                    fileWriter.Close();
                    // Its listener goes too, so a failed reopen below leaves no closed writer
                    // that every later log call would throw on.
                    Trace.Listeners.Clear();
                }

                // backup file paths
                string oldestLog = Path.Combine(tempPath, string.Format("{0}\\{1}_{2}", LOGS_FOLDER, processName, OLDEST_LOG_FILE_NAME));
                string oldLog = Path.Combine(tempPath, string.Format("{0}\\{1}_{2}", LOGS_FOLDER, processName, OLD_LOG_FILE_NAME));

                // remove oldest backup
                try
                {
                    Directory.CreateDirectory(Path.Combine(tempPath, LOGS_FOLDER));
                    // File.Move fails when the destination exists, so the oldest backup is deleted
                    // before the old file is moved onto its name.
                    File.Delete(oldestLog);
                }
                catch (Exception) { }

                try
                {
                    File.Move(oldLog, oldestLog);
                }
                catch (Exception) { }

                try
                {
                    // If the move to the oldest name failed, deleting the old file here still
                    // frees its name for the current log.
                    File.Delete(oldLog);
                }
                catch (Exception) { }

                try
                {
                    // After this move, a new empty current file is created. If the move failed,
                    // the existing file is appended to, so none of its entries are lost.
                    File.Move(logFile, oldLog);
                }
                catch (Exception) { }

                // reinit file path
                fileWriter = new StreamWriter(File.Open(logFile, FileMode.Append, FileAccess.Write, FileShare.Read));
                TextWriterTraceListener listener = new TextWriterTraceListener(fileWriter);

                // assign default trace output
                Trace.AutoFlush = false;
                Trace.IndentSize = 4;
                // The counter restarts with the new file; the next check reads the real size.
                curLog_fileSize = 0;

                Trace.Listeners.Clear();
                Trace.Listeners.Add(listener);
            }
            catch (Exception) { }
        }
    }
}
