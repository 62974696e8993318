/*
 * Describes the interval between two named checkpoints by keeping both names and the time from the
 * first to the second, and renders it as one text line.
 */
using System;
using Dratavo.Common.Extensions;

namespace Dratavo.Common
{
    public class CheckpointStatistics
    {
        public CheckpointStatistics( CheckpointSample sample1, CheckpointSample sample2 )
        {
            Checkpoint1 = sample1.Name;
            Checkpoint2 = sample2.Name;
            // Negative when sample2 was taken earlier; e.g. samples at 120 ms and 450 ms give 330
            // ms.
            Elapsed = sample2.Time.Subtract( sample1.Time );
        }

        public string Checkpoint1 { get; private set; }
        public string Checkpoint2 { get; private set; }
        public TimeSpan Elapsed { get; private set; }

        public override string ToString()
        {
            // Milliseconds are right-aligned in four columns with no decimals, so 330.4 prints as
            // " 330".
            return "Checkpoint {0} - {1}: {2,4:F0}".TryFormat(Checkpoint1, Checkpoint2, Elapsed.TotalMilliseconds);
        }
    }
}
