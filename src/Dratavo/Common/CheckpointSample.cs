/*
 * Holds a fixed label and elapsed time that checkpoint statistics pair into intervals.
 */
using System;

namespace Dratavo.Common
{
    public class CheckpointSample
    {
        public string Name { get; private set; }
        public TimeSpan Time { get; private set; }

        public CheckpointSample( string name, TimeSpan time )
        {
            Name = name;
            Time = time;
        }
    }
}
