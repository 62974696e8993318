/*
 * Reads the macOS version from the process info string. For "Version 10.15.7 (Build 19H2)" it
 * returns "10.15" as the version and 15 as the minor number.
 */
using System;
using Foundation;

namespace Dratavo.Radium.Mac
{
	public class OSHelper
	{
		public OSHelper()
		{
		}

		public static string getOperatingSystemVersion()
		{
			osVersion = NSProcessInfo.ProcessInfo.OperatingSystemVersionString.Substring(8, 5);
			return osVersion;
		}

		public static int getMinorOperatingSystemVersion()
		{
			getOperatingSystemVersion();
			// The replace lets a one-digit minor parse: "10.9." gives "9.", then "9 ", which
			// int.Parse reads as 9.
			return int.Parse(osVersion.Substring(3, 2).Replace(".", " "));
		}

		public static string osVersion { get; set; }
	}
}
