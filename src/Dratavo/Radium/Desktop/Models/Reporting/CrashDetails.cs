/*
 * Holds a crash report's source and details text plus its time, which the three-argument
 * constructor stores as a number rather than as a DateTime.
 */
using Dratavo.Logging;
using Dratavo.Radium.Desktop.Framework;
using Newtonsoft.Json;
using System;
using System.ComponentModel.Composition;

namespace Dratavo.Radium.Desktop.Models.Reporting
{
    public class CrashDetails : IDesktopAdapterModel
	{
		public string Source { get; set; }

		public string Details { get; set; }

		public double TimeUtc { get; set; }

		public CrashDetails()
		{
			// required for serialization support
		}

		public CrashDetails( string source,
							 string details,
							 DateTime timeUtc )
		{
			Source = source;
			Details = details;
			// ToUnixMs turns the DateTime into the double kept in TimeUtc.
			TimeUtc = timeUtc.ToUnixMs();
		}
	}
}
