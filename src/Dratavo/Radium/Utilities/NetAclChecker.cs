using Dratavo.Common;
using Dratavo.Logging;
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;

namespace Dratavo.Radium.Utilities
{
  public static class NetAclChecker
  {
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void AddAddress(string address)
    {
      try
      {
        // Refuse addresses that could smuggle extra arguments into the command line
        if (address != null && address.Any(c => char.IsWhiteSpace(c) || c == '"'))
        {
          return;
        }

        // Netsh reserves this URL for all users, so a non-elevated listener can bind it later.
        var arguments = string.Format(@"http add urlacl url=http://{0}:80/icms/ user=""Everyone""", address);
        ProcessStartInfo psi = new ProcessStartInfo(@"netsh", arguments);

        // Hide the window and say we are going to run as an admin
        psi.Verb = "runas";
        psi.CreateNoWindow = true;
        psi.WindowStyle = ProcessWindowStyle.Hidden;
        psi.UseShellExecute = true;

        // Run the process and wait for it to exit
        var process = Process.Start(psi);
        // Blocks the caller until netsh exits, so the reservation exists before this method
        // returns.
        process.WaitForExit();
      }
      catch (Exception ex)
      {
        // Failures are logged and swallowed, including the user declining elevation, so callers
        // get no signal of success.
        Logger.Error(ex);
      }
    }
  }
}
