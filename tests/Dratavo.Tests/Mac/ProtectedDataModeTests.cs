/*
 * Runs the Mac executable under mono with a --protected_data argument and checks what it prints.
 * Data protected for the current user comes back as the base64 of the unprotected bytes, and input
 * that is not base64 prints nothing. Run requires exit code 0 in both cases.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace Dratavo.Tests.Mac
{
    public class ProtectedDataModeTests
    {
        private static string Run(string argument)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dratavo.Radium.Mac.exe");
            var start = new ProcessStartInfo("mono", "\"" + exe + "\" \"" + argument + "\"")
            {
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            using (var process = Process.Start(start))
            {
                // Reads all output before waiting for exit, so a child that fills the redirected
                // pipe cannot block forever.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
                return output.Trim();
            }
        }

        [Fact]
        public void PrintsUnprotectedDataAsBase64()
        {
            var data = Encoding.UTF8.GetBytes("saved session");
            var protectedData = ProtectedData.Protect(data, null, DataProtectionScope.CurrentUser);

            Assert.Equal(Convert.ToBase64String(data), Run("--protected_data=" + Convert.ToBase64String(protectedData)));
        }

        [Fact]
        public void PrintsNothingForBadBase64()
        {
            Assert.Equal("", Run("--protected_data=not*base64"));
        }
    }
}
