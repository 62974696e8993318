/*
 * Summarizes durations as count, min, max, average and standard deviation, all zero for an empty
 * array, and prints them in milliseconds.
 */
using System;
using System.Linq;
using Dratavo.Common.Extensions;

namespace Dratavo.Common
{
	public class StopwatchStatistics
	{
		public StopwatchStatistics( TimeSpan[] samples )
		{
			SampleCount = samples.Length;
            // Any() guards each figure because Min and Max throw InvalidOperationException on an
            // empty sequence.
            Min = samples.Any() ? samples.Min() : TimeSpan.FromMilliseconds(0);
            Max = samples.Any() ? samples.Max() : TimeSpan.FromMilliseconds(0);
            Average = samples.Any() ? samples.Average() : TimeSpan.FromMilliseconds( 0 );
            StdDev = samples.Any() ?  samples.StdDev() : TimeSpan.FromMilliseconds(0);
		}

        public int SampleCount { get; private set; }
		public TimeSpan Min { get; private set; }
		public TimeSpan Max { get; private set; }
		public TimeSpan Average { get; private set; }
		public TimeSpan StdDev { get; private set; }

        public override string ToString()
        {
            // Indices pick arguments out of order so the line leads with Avg; e.g. 3 samples
            // averaging 12.4 ms give "Avg   12" … "Cnt    3".
            return "Avg {1,4:F0},    StdDev {4,4:F0}, Min {2,4:F0}, Max {3,4:F0}, Cnt {0,4:F0}".TryFormat(SampleCount, Average.TotalMilliseconds, Min.TotalMilliseconds, Max.TotalMilliseconds, StdDev.TotalMilliseconds, base.ToString());
        }
	}
}
