/*
 * Checks that LogFile.GetNewLines returns only unread lines, and reads from the first byte again
 * once the file is rewritten shorter than what was already read. Each test instance uses its own
 * temporary log, removed on dispose.
 */
using System;
using System.IO;
using Dratavo.Radium.Overlay;
using Xunit;

namespace Dratavo.Tests.Radium
{
    public class LogFileWatcherTests : IDisposable
    {
        private readonly string _log = Path.Combine(Path.GetTempPath(), "game-" + Guid.NewGuid().ToString("N") + ".log");

        public void Dispose()
        {
            if (File.Exists(_log)) File.Delete(_log);
        }

        [Fact]
        public void ALogTruncatedInPlaceIsReadAgainFromItsStart()
        {
            var logFile = new LogFileWatcher.LogFile(_log);
            File.WriteAllText(_log, "first line of a long session\nsecond line\n");
            Assert.Equal(new[] { "first line of a long session", "second line" }, logFile.GetNewLines());

            // The rewrite leaves 12 bytes where 41 were already read.
            File.WriteAllText(_log, "new session\n");

            Assert.Equal(new[] { "new session" }, logFile.GetNewLines());
        }
    }
}
