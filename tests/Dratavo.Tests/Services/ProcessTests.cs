/*
 * Tests for starting processes and for finding and killing them, run through /bin/sh, so they need
 * a Unix-like host. The runner tests cover argument quoting, reading output while waiting, and
 * timeouts. The checker test covers the current process, a child of a shell, and the lookup that
 * is refused outside Windows.
 */
using System.Diagnostics;
using Dratavo.Domain.IO;
using Dratavo.TechService.Platform;
using Dratavo.TechService.Processes;
using Xunit;

namespace Dratavo.Tests.Services
{
    public class ProcessTests
    {
        [Fact]
        public void RunQuotesArgumentsWithSpacesAndReadsTheOutput()
        {
            // "sh" becomes $0, so $# counts "a b" and "c" as 2, and $1 prints "a b" as one
            // argument, giving "2 a b\n".
            var result = new ProcessRunner().Run(new RunProcessCommand(
                "/bin/sh", new[] { "-c", "echo $# $1", "sh", "a b", "c" },
                waitForExit: true, timeout: 10000, readStdout: true));

            Assert.Equal(0, result.ExitCode);
            Assert.Equal("2 a b\n", result.Stdout);
        }

        [Fact]
        public void RunDrainsOutputLargerThanThePipeWhileWaiting()
        {
            // The output fills the pipe; stdout is then closed and the process lives on briefly.
            var result = new ProcessRunner().Run(new RunProcessCommand(
                "/bin/sh", new[] { "-c", "head -c 200000 /dev/zero | tr '\\0' a; exec >&-; sleep 1" },
                waitForExit: true, timeout: 5000, readStdout: true));

            Assert.Equal(0, result.ExitCode);
            // All 200000 characters must arrive, so reading must keep going while the runner
            // waits.
            Assert.Equal(200000, result.Stdout.Length);
        }

        [Fact]
        public void RunGivesNoExitCodeWhenTheTimeoutPasses()
        {
            // The 200 ms timeout ends well before the 5 second sleep.
            var result = new ProcessRunner().Run(new RunProcessCommand(
                "/bin/sh", new[] { "-c", "exec sleep 5" }, waitForExit: true, timeout: 200));
            // The runner leaves the process running after the timeout, so the test kills it.
            result.Process.Kill();

            Assert.Null(result.ExitCode);
        }

        [Fact]
        public void CheckerFindsRunningProcessesAndRefusesWindowsOnlyLookupsElsewhere()
        {
            var checker = new ProcessChecker(null, new PlatformResolver());
            var self = Process.GetCurrentProcess();

            Assert.True(checker.ProcessExists(self.Id));
            // -1 is never a valid pid.
            Assert.False(checker.ProcessExists(-1));
            // A process not of this one: once killed, its parent reaps it, yet its pid still finds it.
            using (var parent = Process.Start(new ProcessStartInfo("sh", "-c \"sleep 60 & echo $!; wait\"") { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                // The shell prints $!, the pid of its background sleep, as its first line of
                // output.
                var pid = int.Parse(parent.StandardOutput.ReadLine());
                Assert.True(checker.ProcessExists(pid));
                Assert.True(new ProcessKiller().Kill(pid));
                // The parent's wait ends only once the killed child has exited.
                Assert.True(parent.WaitForExit(10000));
                Assert.False(checker.ProcessExists(pid));
            }
            Assert.Equal(self.Id, checker.GetProcessInfo(self.Id).Id);
            Assert.Null(checker.GetProcessInfo(-1));
            // Assert.Throws matches the exact type, so a derived exception would fail this check.
            Assert.Throws<System.Exception>(() => checker.GetProcessWithCommandLineById(self.Id));
        }
    }
}
