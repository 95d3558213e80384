using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using Xunit;

namespace MusicStudio.Tests
{
    [Serializable]
    public class ClonePart
    {
        public string Name;
    }

    [Serializable]
    public class CloneHolder
    {
        public ClonePart First;
        public ClonePart Second;
        public List<ClonePart> All;
    }

    public class NotSerializable
    {
    }

    public class CommonTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "CommonTests_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }

        private static string ReadShared(string file)
        {
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        [Fact]
        public void LogManagerWritesEntriesFromItsLevelUp()
        {
            LogfileManager.Instance.Initialize("CommonTests", "", LogLevel.WARNING, folder);
            ILog log = LogfileManager.Instance.GetLog("LevelTest");
            log.Debug("debug line");
            log.Info("info line");
            log.Warning("warning line");
            log.Error("error line");

            string logFile = LogfileManager.Instance.ActualLogAndAllCrashes().Single(f => Path.GetFileName(f).StartsWith("applicationLog_00000_"));
            string text = ReadShared(logFile);
            Assert.Contains("warning line", text);
            Assert.Contains("error line", text);
            Assert.DoesNotContain("info line", text);
            Assert.DoesNotContain("debug line", text);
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
            string crashFile = LogfileManager.Instance.ActualLogAndAllCrashes().Single(f => Path.GetFileName(f).StartsWith("00000Crash_00000_"));
            string text = ReadShared(crashFile);
            Assert.Contains("System.InvalidOperationException: boom", text);
            Assert.Contains("System.IO.IOException: disk gone", text);

            LogfileManager.Instance.CleanupLastCrashes();
            Assert.False(File.Exists(crashFile));
        }

        [Fact]
        public void ClonerCopiesDeepAndKeepsSharedReferences()
        {
            var part = new ClonePart { Name = "a" };
            var source = new CloneHolder { First = part, Second = part, All = new List<ClonePart> { part } };

            CloneHolder copy = ObjectCloner.Clone(source);

            Assert.NotSame(source.First, copy.First);
            Assert.Equal("a", copy.First.Name);
            Assert.Same(copy.First, copy.Second);
            Assert.Same(copy.First, copy.All[0]);
            Assert.Throws<Exception>(() => ObjectCloner.Clone(new NotSerializable()));
        }
    }
}
