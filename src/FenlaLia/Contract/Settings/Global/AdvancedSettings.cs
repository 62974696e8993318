/*
 * Holds two unsigned 16-bit advanced settings, so each ranges from 0 to 65535.
 */
using System;

using Newtonsoft.Json;

namespace FenlaLia.Contract.Settings.Global
{
    public class AdvancedSettings
	{
		public UInt16 FileScanJobsCount { get; set; }

		public UInt16 LogLevel { get; set; }
	}
}
