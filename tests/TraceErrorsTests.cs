/*
 * Checks that TraceErrors.LogF appends its text to a log file named after the process, in a Logs
 * folder under the temp path.
 */
using System;
using System.Diagnostics;
using System.IO;
using TraceErrorsLib;
using Xunit;

namespace Tests
{
    public class TraceErrorsTests
    {
        [Fact]
        public void LogF_PutsItsLineIntoTheLogFile()
        {
            string marker = "LogF test " + Guid.NewGuid();
            TraceErrors.LogF(marker);

            string logFile = Path.Combine(Path.GetTempPath(), "Logs", Process.GetCurrentProcess().ProcessName + "_Log.txt");
            // FileShare.ReadWrite lets the file open even while the logger still has it open for
            // writing.
            using (var reader = new StreamReader(new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                Assert.Contains(marker, reader.ReadToEnd());
            }
        }
    }
}
