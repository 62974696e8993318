using System;
using System.Linq;
using System.Security.Cryptography;

namespace Dratavo.Radium.Mac
{
	class MainClass
	{
		static void Main(string[] args)
		{
			// Only the first argument starting with "--protected_data=" counts; everything after
			// the first '=' is the value, so "--protected_data=abc=" yields "abc=".
			var protectedData = GetProtectedDataArgument(args);
			// A null or empty value falls through to a normal app launch, so "--protected_data="
			// alone starts the app.
			if (!String.IsNullOrEmpty(protectedData))
			{
				UnprotectAndWrite(protectedData);
				// Returns before NSApplication.Init, so this mode never starts the UI.
				return;
			}

			AppKit.NSApplication.Init();

			AppKit.NSApplication.Main(args);
		}

		/// <summary>
		/// Parses the command line args to find out if a protected data arg is provided. This arg is used to unprotect the data and write it to stdout instead of launching the app.
		/// </summary>
		/// <param name="args">Reference to the command line args</param>
		/// <returns>Protected data</returns>
		private static string GetProtectedDataArgument(string[] args)
		{
			string protectedData = null;
			try
			{
				protectedData = args
					.Where(a => a.StartsWith("--protected_data=", StringComparison.Ordinal))
					.Select(a => a.Substring(a.IndexOf('=') + 1))
					.FirstOrDefault();
			}
			catch { }

			return protectedData;
		}

		/// <summary>
		/// Take a base 64 encoded version of protected data, unprotect it, and then
		/// write another base 64 encoded copy to stdout.
		/// </summary>
		/// <param name="protectedData">Protected data arguments</param>
		private static void UnprotectAndWrite(string protectedData)
		{
			// Bad base 64 or failed unprotecting is swallowed, so nothing is written and the exit
			// looks the same as success.
			try
			{
				var protectedBytes = Convert.FromBase64String(protectedData);
				var unprotectedBytes = ProtectedData.Unprotect(protectedBytes, null, DataProtectionScope.CurrentUser);
				var unprotectedData = Convert.ToBase64String(unprotectedBytes);
				Console.WriteLine(unprotectedData);
			}
			catch { }
		}
	}
}
