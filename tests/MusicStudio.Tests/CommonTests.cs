/*
 * Runs the log manager twice over one temporary folder to check crash reporting: an exception
 * logged in the first run is not a crash of that run, but the second Initialize over the same
 * folder reports it, and CleanupLastCrashes deletes the crash file.
 */
using System;
using System.IO;
using System.Linq;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using Xunit;

namespace MusicStudio.Tests
{
    public class CommonTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits, so each test instance gets its own folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "CommonTests_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }

        private static string ReadShared(string file)
        {
            // ReadWrite and Delete sharing let the file be opened while the log manager may still
            // hold it.
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        [Fact]
        public void CrashOfOneRunIsReportedByTheNextRun()
        {
            LogfileManager.Instance.Initialize("CommonTests", "", LogLevel.INFO, folder);
            LogfileManager.Instance.LogException(new InvalidOperationException("boom", new IOException("disk gone")));
            Assert.False(LogfileManager.Instance.HasCrashes());

            LogfileManager.Instance.Initialize("CommonTests", "", LogLevel.INFO, folder);
            Assert.True(Directory.Exists(Path.Combine(folder, "00001")));
            Assert.True(LogfileManager.Instance.HasCrashes());
            // Single fails unless exactly one file matches.
            string crashFile = LogfileManager.Instance.ActualLogAndAllCrashes().Single(f => Path.GetFileName(f).StartsWith("00000Crash_00000_"));
            string text = ReadShared(crashFile);
            Assert.Contains("System.InvalidOperationException: boom", text);
            Assert.Contains("System.IO.IOException: disk gone", text);

            LogfileManager.Instance.CleanupLastCrashes();
            Assert.False(File.Exists(crashFile));
        }
    }
}
