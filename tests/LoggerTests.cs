using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using AlriRo;
using Xunit;

// The Logger is static and process-wide, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlriRo.Tests
{
    /// <summary>
    /// One test for each job of the library, then the rules those jobs rest on. Each test starts
    /// with an empty ring buffer, no open file and an empty log folder, and reads its lines back
    /// from the file that CurrentLogFilePath names.
    /// </summary>
    public class LoggerTests : IDisposable
    {
        private const string Stamp = @"\(\d\d:\d\d:\d\d\.\d{3} \d+\) ";

        public LoggerTests()
        {
            Logger.ModuleName = "AlriRoTests";
            Logger.LoggingLevel = LoggingLevels.Verbose;
            // Writing one line empties the ring buffer that an earlier test may have filled.
            Logger.LogMessage(LoggingLevels.Verbose, "setup");
            Logger.CloseLogFile();
            Directory.Delete(Logger.CurrentLogsDirectory, true);
        }

        public void Dispose()
        {
            Logger.ClearAlertLevel();
            Logger.VsOutputEnabled = false;
            Logger.CloseLogFile();
        }

        private static int Here([CallerLineNumber] int line = 0)
        {
            return line;
        }

        private static string Source(int line)
        {
            return string.Format(" on line {0} in LoggerTests.cs", line);
        }

        private static string[] ReadLog()
        {
            string path = Logger.CurrentLogFilePath;
            Logger.CloseLogFile();
            return File.ReadAllLines(path);
        }

        [Fact]
        public void LogMessageWritesHeaderAndLineWithSource()
        {
            Logger.LoggingLevel = LoggingLevels.Information;
            Logger.LogMessage(LoggingLevels.Warning, "first\nsecond"); int line = Here();
            Logger.LogMessage(LoggingLevels.Verbose, "too verbose");

            Assert.Equal(Logger.CurrentLogsDirectory, Path.GetDirectoryName(Logger.CurrentLogFilePath));
            string[] lines = ReadLog();
            Assert.Equal(5, lines.Length);
            Assert.Matches("^I:" + Stamp + @"\*\*\* Started logging \d{4}/\d\d/\d\d, level = Information$", lines[0]);
            Assert.Matches("^I:" + Stamp + @"\*\*\*   Program: ", lines[1]);
            Assert.Matches("^I:" + Stamp + @"\*\*\*   Process \d+, ", lines[2]);
            Assert.Matches("^W:" + Stamp + "first\u00B6second" + Source(line) + "$", lines[4]);

            // Lines logged from several threads at once all reach one file, each whole.
            var threads = Enumerable.Range(0, 4).Select(t => new System.Threading.Thread(() =>
            {
                for (int i = 0; i < 2000; i++)
                {
                    Logger.LogMessage(LoggingLevels.Warning, "thread " + t);
                }
            })).ToList();
            threads.ForEach(t => t.Start());
            threads.ForEach(t => t.Join());
            lines = ReadLog();
            Assert.Equal(3 + 1 + 4 * 2000, lines.Length);
            Assert.Contains("Ant: too verbose", lines[3]);
            Assert.All(lines.Skip(4), l => Assert.Matches("^W:" + Stamp + @"thread \d on line \d+ in LoggerTests.cs$", l));
        }

        [Fact]
        public void RingBufferWritesLastTenNonTimingLinesOldestFirstThenEmpties()
        {
            Logger.LoggingLevel = LoggingLevels.Warning;
            int line = 0;
            for (int i = 0; i < 12; i++)
            {
                Logger.LogMessage(LoggingLevels.Information, "context " + i); line = Here();
                Logger.LogTimingStart("skipped");
            }
            Logger.LogMessage(LoggingLevels.Error, "trigger");
            Logger.LogMessage(LoggingLevels.Error, "again");

            string[] lines = ReadLog();
            Assert.Equal(3 + 10 + 2, lines.Length);
            for (int i = 0; i < 10; i++)
            {
                Assert.Matches("^I:" + Stamp + "Ant: context " + (i + 2) + Source(line) + "$", lines[3 + i]);
            }
            Assert.EndsWith("trigger" + Source(line + 3), lines[13]);
            Assert.EndsWith("again" + Source(line + 4), lines[14]);
        }

        [Fact]
        public void LogErrorWritesExceptionThenInnerExceptions()
        {
            int line = 0;
            try
            {
                throw new InvalidOperationException("outer", new ArgumentException("inner"));
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Failed"); line = Here();
            }

            string[] lines = ReadLog();
            Assert.Equal(5, lines.Length);
            Assert.Matches("^E:" + Stamp + @"Failed: outer\(System.InvalidOperationException\)\u00B6.*LogErrorWritesExceptionThenInnerExceptions.*" + Source(line) + "$", lines[3]);
            Assert.Matches("^E:" + Stamp + @"Inner exception: inner\(System.ArgumentException\)\u00B6 on line 0 in $", lines[4]);
        }

        [Fact]
        public void TimingLinesAreWrittenAndBlankIdsRefused()
        {
            Logger.LoggingLevel = LoggingLevels.Timing;
            Logger.LogTimingStart("load"); int line = Here();
            Logger.LogTimingStop("load");
            using (new LoggingTimer("block"))
            {
            }

            string[] lines = ReadLog();
            Assert.Equal(8, lines.Length);
            Assert.Matches("^T:" + Stamp + "Start Timing: load" + Source(line) + "$", lines[4]);
            Assert.Matches("^T:" + Stamp + "Stop Timing: load" + Source(line + 1) + "$", lines[5]);
            Assert.Matches("^T:" + Stamp + "Start Timing: block on line \\d+ in LoggingTimer.cs$", lines[6]);
            Assert.Matches("^T:" + Stamp + "Stop Timing: block on line \\d+ in LoggingTimer.cs$", lines[7]);
            Assert.ThrowsAny<ArgumentException>(() => Logger.LogTimingStart(null));
            Assert.Throws<ArgumentException>(() => Logger.LogTimingStart("  "));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void StartTimerAndForgetIt()
        {
            new LoggingTimer("forgotten");
        }

        [Fact]
        public void UndisposedTimerLogsFromItsFinalizer()
        {
            // The timer is made on a thread of its own, whose stack is gone when the GC runs.
            var thread = new System.Threading.Thread(StartTimerAndForgetIt);
            thread.Start();
            thread.Join();
            GC.Collect();
            GC.WaitForPendingFinalizers();

            string[] lines = ReadLog();
            Assert.Contains(lines, l => l.StartsWith("E:(") && l.Contains("Logging Timer \"forgotten\" still running."));
        }

        [Fact]
        public void TempFileLinesNameTheCaller()
        {
            Logger.LogTempFileCreate("report.tmp"); int line = Here();
            Logger.LogTempFileDelete("report.tmp");

            string[] lines = ReadLog();
            Assert.Matches("^V:" + Stamp + "Created temp file \"report.tmp\"" + Source(line) + "$", lines[3]);
            Assert.Matches("^V:" + Stamp + "Deleted temp file \"report.tmp\"" + Source(line + 1) + "$", lines[4]);
        }

        [Fact]
        public void TrapezeMessageHasNoSource()
        {
            Logger.LogTrapezeMessage(LoggingLevels.Error, "from trapeze");

            string[] lines = ReadLog();
            Assert.Matches("^E:" + Stamp + ":TPZ: from trapeze$", lines[3]);
        }

        [Fact]
        public void LevelNamesMatchByPrefixIgnoringCase()
        {
            foreach (LoggingLevels level in Enum.GetValues(typeof(LoggingLevels)))
            {
                Assert.Equal(level, Logger.NameToLevel(Logger.LevelToName(level)));
            }
            Assert.Equal(LoggingLevels.Error, Logger.NameToLevel("err"));
            Assert.Equal(LoggingLevels.Information, Logger.NameToLevel("INFO"));
            Assert.Equal(LoggingLevels.Verbose, Logger.NameToLevel("v"));
            Assert.Equal(LoggingLevels.Error, Logger.NameToLevel(""));
            Assert.Throws<ArgumentException>(() => Logger.NameToLevel("loud"));
        }

        [Fact]
        public void SettingTheLevelLogsAChangeOnlyAndAppliesTheThreshold()
        {
            Logger.LoggingLevel = LoggingLevels.Information; int line = Here();
            Logger.LoggingLevel = LoggingLevels.Information;
            Logger.LogMessage(LoggingLevels.Verbose, "hidden");
            Logger.LogMessage(LoggingLevels.Information, "shown");

            string[] lines = ReadLog();
            Assert.Equal(6, lines.Length);
            Assert.Matches("^I:" + Stamp + "Set logging level to \"Information\" from \"Verbose\"" + Source(line) + "$", lines[3]);
            Assert.Contains("Ant: hidden", lines[4]);
            Assert.Contains(") shown", lines[5]);
        }

        [Fact]
        public void FreshLoggerStartsAtTheBuildsLevel()
        {
            AppDomain domain = AppDomain.CreateDomain("fresh", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.DoCallBack(() => AppDomain.CurrentDomain.SetData("level", Logger.LoggingLevel));
#if DEBUG
                Assert.Equal(LoggingLevels.Verbose, domain.GetData("level"));
#else
                Assert.Equal(LoggingLevels.Warning, domain.GetData("level"));
#endif
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void OldLogsAreDeletedWhenTheNextFileOpens()
        {
            string folder = Logger.CurrentLogsDirectory;
            Directory.CreateDirectory(folder);
            string oldFile = Path.Combine(folder, "old.log");
            string recentFile = Path.Combine(folder, "recent.log");
            File.WriteAllText(oldFile, "old");
            File.WriteAllText(recentFile, "recent");
            File.SetLastWriteTime(oldFile, DateTime.Now.AddDays(-4));
            File.SetLastWriteTime(recentFile, DateTime.Now.AddDays(-2));
            try
            {
                Logger.DaysToKeepLogs = 3; int line = Here();

                Assert.False(File.Exists(oldFile));
                Assert.True(File.Exists(recentFile));
                Assert.Matches("^I:" + Stamp + "Keep logs for 3 days" + Source(line) + "$", ReadLog()[3]);
            }
            finally
            {
                Logger.DaysToKeepLogs = 7;
            }
        }

        [Fact]
        public void ModuleNameClosesTheFileAndNamesTheFolder()
        {
            Logger.LogMessage(LoggingLevels.Error, "before");
            Logger.ModuleName = "Alri/Ro";
            Assert.Equal("", Logger.CurrentLogFilePath);

            Logger.LogMessage(LoggingLevels.Error, "after"); int line = Here();
            string folder = Path.GetDirectoryName(Logger.CurrentLogFilePath);
            Assert.Equal("Alri_Ro_logs", Path.GetFileName(folder));
            Assert.EndsWith("after" + Source(line), ReadLog()[3]);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ClosedExpiredAndFullFilesAreLeftForNewOnes()
        {
            Logger.LogMessage(LoggingLevels.Error, "one"); int line = Here();
            string first = Logger.CurrentLogFilePath;
            Logger.CloseLogFile();
            Assert.Equal("", Logger.CurrentLogFilePath);
            // File names carry milliseconds; wait so the next name differs.
            System.Threading.Thread.Sleep(5);
            Logger.LogMessage(LoggingLevels.Error, "two");
            string second = Logger.CurrentLogFilePath;
            Assert.NotEqual(first, second);
            Assert.EndsWith("one" + Source(line), File.ReadAllLines(first).Last());

            // A file opened yesterday expired at today's midnight.
            typeof(Logger).GetField("_expiryTime", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, (DateTime?)DateTime.Today);
            System.Threading.Thread.Sleep(5);
            Logger.LogMessage(LoggingLevels.Error, "three");
            Assert.NotEqual(second, Logger.CurrentLogFilePath);
            Assert.Equal(4, File.ReadAllLines(second).Length);

            // 100,000 characters are 200,000 UTF-16 bytes: the 25th line passes 4,999,000.
            var paths = new List<string>();
            string text = new string('x', 100000);
            Logger.CloseLogFile();
            for (int i = 0; i < 26; i++)
            {
                Logger.LogTrapezeMessage(LoggingLevels.Error, text);
                paths.Add(Logger.CurrentLogFilePath);
            }
            Assert.Equal(25, paths.Count(p => p == paths[0]));
            Assert.Equal(3 + 25, File.ReadAllLines(paths[0]).Length);
            Assert.Equal(3 + 1, ReadLog().Length);
        }

        [Fact]
        public void ConsoleEchoFollowsVsOutputEnabled()
        {
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            int line;
            try
            {
                Logger.LogMessage(LoggingLevels.Warning, "quiet");
                Logger.VsOutputEnabled = true;
                Logger.LogMessage(LoggingLevels.Warning, "echoed"); line = Here();
                Logger.LogTrapezeMessage(LoggingLevels.Information, "tpz");
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Equal("W: echoed" + Source(line) + Environment.NewLine + "I: :TPZ: tpz" + Environment.NewLine, output.ToString());
        }

        [Fact]
        public void AlertBoxesShowAtOrBelowTheAlertLevelUntilCleared()
        {
            var titles = new List<string>();
            var timer = new Timer { Interval = 200 };
            timer.Tick += (sender, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    titles.Add(form.Text);
                    form.Close();
                }
            };
            timer.Start();
            try
            {
                Logger.AlertLevel = LoggingLevels.Warning;
                Logger.LogMessage(LoggingLevels.Information, "no box");
                Logger.LogTrapezeMessage(LoggingLevels.Error, "no box either");
                Logger.LogMessage(LoggingLevels.Warning, "box");
                Logger.LogError(new InvalidOperationException("boom"), "Failed");
                Logger.ClearAlertLevel();
                Logger.LogMessage(LoggingLevels.Error, "no box after clearing");
            }
            finally
            {
                timer.Dispose();
            }

            string process = Process.GetCurrentProcess().ProcessName;
            Assert.Equal(new[] { "DEBUG ALERT: Logging Warning in " + process, "DEBUG ALERT: Logging error in " + process }, titles);
        }
    }
}
