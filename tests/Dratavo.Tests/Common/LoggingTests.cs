/*
 * Checks the static Logger: level filtering, the JSON fields written for an error entry, and how
 * many old log files Init keeps. LogLevel is global, so the field saves it and Dispose restores it
 * after each test.
 */
using System;
using System.IO;
using System.Linq;
using Dratavo.Logging;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Dratavo.Tests.Common
{
    public class LoggingTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "logs-" + Guid.NewGuid().ToString("N"));
        private readonly LogLevel _level = Logger.LogLevel;

        public void Dispose() => Logger.LogLevel = _level;

        [Fact]
        public void WritesEntriesAtOrAboveTheLevelAsJsonLinesWithCategoryAndError()
        {
            // Init points logging at the per-test folder; the folder must then appear in
            // Logger.LogDirs.
            Logger.Init(new LoggerConfig(_dir, "Test"), new Version(1, 2));
            Logger.LogLevel = LogLevel.Info;
            var category = new LogCategory("Logging test");

            // With the level at Info, this Debug entry must not be written.
            category.Debug("hidden");
            category.Error(new InvalidOperationException("broken"), "extract failed", new { File = "a.zip" });
            // Flush comes before reading, so the entry is on disk.
            Logger.Flush();

            // Exactly one log file must be in the folder; its lines are filtered by Source because
            // the file can hold entries from other categories.
            var entries = File.ReadAllLines(Logger.GetLogs(_dir).Single())
                .Select(JObject.Parse)
                .Where(e => (string)e["Source"] == "Logging test")
                .ToArray();
            var entry = Assert.Single(entries);
            Assert.Equal((int)LogLevel.Error, (int)entry["Level"]);
            Assert.Equal("extract failed", (string)entry["Message"]);
            Assert.Equal("a.zip", (string)entry["Data"]["File"]);
            Assert.Equal(typeof(InvalidOperationException).FullName, (string)entry["Error"]["Type"]);
            Assert.Contains(Logger.LogDirs, d => d == _dir);
        }

        [Fact]
        public void InitKeepsOnlyTheNewestLogFilesOfItsName()
        {
            Directory.CreateDirectory(_dir);
            // The folder starts with two files named Test and one named Other; the Other file's
            // name is not Init's concern.
            foreach (var old in new[] { "Test_20200101-000000-000.log", "Test_20210101-000000-000.log", "Other_20200101-000000-000.log" })
            {
                File.WriteAllText(Path.Combine(_dir, old), "{}");
            }

            // LogRetainCount is 2, and the folder held only these three files, so the third name
            // left afterwards is a file Init created. Only the newer old Test file is kept beside
            // it.
            Logger.Init(new LoggerConfig(_dir, "Test") { LogRetainCount = 2 }, null);

            var names = Directory.GetFiles(_dir).Select(Path.GetFileName).OrderBy(n => n).ToArray();
            Assert.Equal(3, names.Length);
            Assert.Contains("Other_20200101-000000-000.log", names);
            Assert.Contains("Test_20210101-000000-000.log", names);
            Assert.DoesNotContain("Test_20200101-000000-000.log", names);
        }
    }
}
