/*
 * Event data carrying one idle duration as a TimeSpan.
 */
using System;

namespace Dratavo.Radium {
	public class TimespanEventArgs : EventArgs {
		public TimeSpan IdleTime { get; set; }
	}
}
