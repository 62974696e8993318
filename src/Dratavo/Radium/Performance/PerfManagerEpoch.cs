/*
 * Captures a single timing epoch for the process. Initialize records when the OS says the process
 * started, the current UTC time and a running stopwatch. Elapsed and StartTimeOffset are derived
 * from those values, so Initialize must run first, or Elapsed fails on a null Stopwatch.
 */
using System;
using System.Diagnostics;
using System.Collections.Concurrent;

using Dratavo.Radium.Controllers;
using Dratavo.Radium.Utilities;
using Dratavo.Logging;

namespace Dratavo.Radium.Performance
{
	public class PerfManagerEpoch
	{
		public static bool EnablePerfLogging = false;
		
		public static DateTime StartTime {get;private set;}
		public static Stopwatch Stopwatch {get;private set;}
		public static bool      IsInitialized {get;private set;}

		public static long      Elapsed {
			get {
				return Stopwatch.ElapsedMilliseconds;
			}
		}

		public static DateTime ProcessStartTime {get;private set;}

		private static long _startTimeOffset = -1;
		public static long      StartTimeOffset {
			get {
				if (_startTimeOffset == -1) {
					// Computed once and then cached. For example, a process that started 2,500 ms
					// before Initialize gives 2500. It gives 0 when the process start time could
					// not be read.
					_startTimeOffset = ProcessStartTime == DateTime.MinValue ? 0 : (long)(StartTime - ProcessStartTime).TotalMilliseconds;
				}
				return _startTimeOffset;
			}
		}

		static public bool Initialize() {
			// Later calls return false and keep the first epoch.
			if (IsInitialized) {
				return false;
			}
			try {
				ProcessStartTime = Process.GetCurrentProcess().StartTime.ToUniversalTime();
			} catch (Exception) {
				ProcessStartTime = DateTime.MinValue;
			}
			StartTime = DateTime.UtcNow;
			Stopwatch = Stopwatch.StartNew();
			IsInitialized = true;

			return true;
		}
	}
}
