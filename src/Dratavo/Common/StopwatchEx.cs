/*
 * Wraps a Stopwatch and records named checkpoints within a run and the elapsed totals of past
 * runs. Start and NotifyCheckpoint record the current elapsed time as checkpoint samples. Stop
 * stores the total with a snapshot of those checkpoints, then adds a Stop checkpoint.
 * CheckpointStats turns checkpoints into intervals, Stats summarizes the stored totals, and each
 * Sampler prunes its queue to its limit after every add.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using Dratavo.Common.Extensions;

namespace Dratavo.Common
{
    public class StopwatchEx
    {
        readonly Stopwatch _stopwatch = new Stopwatch();
        /// <summary>
        /// Limit int.MaxValue, so checkpoints pile up until Reset.
        /// </summary>
        readonly Sampler<CheckpointSample> _checkpointSamples = new Sampler<CheckpointSample>( int.MaxValue );
        readonly Sampler<Sample> _sampler;

        public StopwatchEx() : this( 100 )
        { }

        public StopwatchEx( int maxQueuedSamples )
        {
            _sampler = new Sampler<Sample>( maxQueuedSamples );
        }

        public bool IsRunning { get { return _stopwatch.IsRunning; } }
        public TimeSpan Elapsed { get { return _stopwatch.Elapsed; } }
        public long ElapsedMilliseconds { get { return _stopwatch.ElapsedMilliseconds; } }
        public long ElapsedTicks { get { return _stopwatch.ElapsedTicks; } }

        /// <summary>
        /// Computed fresh on each read from the totals held right now.
        /// </summary>
        public StopwatchStatistics Stats
        {
            get
            {
                return new StopwatchStatistics(
                    _sampler.Samples.Select( s => s.Time ).ToArray() );
            }
        }

        /// <summary>
        /// Each result is the time from its first checkpoint sample to its second, in recording
        /// order.
        /// </summary>
        public CheckpointStatistics[] CheckpointStats
        {
            get
            {
                return _checkpointSamples.Samples.Pairs(
                    ( s1, s2 ) => new CheckpointStatistics( s1, s2 ) )
                    .ToArray();
            }
        }

        /// <summary>
        /// E.g. 1234.6 ms elapsed prints "1235, " then the statistics text.
        /// </summary>
        public string Results { get { return "{0,4:F0}, {1}".TryFormat(Elapsed.TotalMilliseconds, Stats); } }

        public void Start()
        {
            // Taken before the watch resumes, so it equals the elapsed total so far, 0 on the
            // first run.
            _checkpointSamples.AddSample(new CheckpointSample("Start", _stopwatch.Elapsed));
            _stopwatch.Start();
        }

        public void Stop()
        {
            _stopwatch.Stop();
            // Recorded before the Stop checkpoint, so the snapshot ends at the last Start or
            // NotifyCheckpoint.
            _sampler.AddSample( new Sample(_stopwatch.Elapsed, _checkpointSamples.Samples) );
            _checkpointSamples.AddSample(new CheckpointSample("Stop", _stopwatch.Elapsed));
        }

        public void Reset()
        {
            // Clears the watch and checkpoints but keeps run totals; ResetStatistics clears only
            // those totals.
            _stopwatch.Reset();
            _checkpointSamples.PurgeSamples();
        }

        public void ResetStatistics()
        {
            _sampler.PurgeSamples();
        }

        /// <summary>
        /// Unlike Stopwatch.Restart, elapsed keeps accumulating: Stop records the current total,
        /// and Stop and Start checkpoints share the same time.
        /// </summary>
        public void Restart()
        {
            Stop();
            Start();
        }

        public void NotifyCheckpoint( string checkpointName )
        {
            _checkpointSamples.AddSample( new CheckpointSample( checkpointName, _stopwatch.Elapsed ) );
        }

        public override string ToString()
        {
            var result = new System.Text.StringBuilder();
            result.AppendLine( "StopWatchEx Elapsed: {0,4:F0}".TryFormat(_stopwatch.ElapsedMilliseconds) );
            result.AppendLine( "StopWatchEx Stats: {0}".TryFormat( Stats ) );

            foreach( var cp in CheckpointStats )
            {
                result.AppendLine( cp.ToString() );
            }

            return result.ToString();
        }


        /// <summary>
        /// Uses the default limit of 100 stored totals.
        /// </summary>
        public static StopwatchEx StartNew()
        {
            var sw = new StopwatchEx();
            sw.Start();

            return sw;
        }

        #region Sampler

        /// <summary>
        /// A run total plus the checkpoints as they were at Stop; only Time feeds Stats.
        /// </summary>
        class Sample
        {
            public TimeSpan Time { get; private set; }
            public CheckpointSample[] CheckpointSamples { get; private set; }

            public Sample(TimeSpan time, CheckpointSample[] checkpointSamples )
            {
                Time = time;
                CheckpointSamples = checkpointSamples;
            }
        }

        class Sampler<T>
        {
            readonly int _maxQueuedSamples;
            readonly ConcurrentQueue<T> _samples = new ConcurrentQueue<T>();

            public Sampler( int maxQueuedSamples )
            {
                _maxQueuedSamples = maxQueuedSamples;
            }

            /// <summary>
            /// ToArray returns a snapshot in queue order, so callers can enumerate while others
            /// add.
            /// </summary>
            public T[] Samples
            {
                get { return _samples.ToArray(); }
            }

            public void AddSample( T sample )
            {
                _samples.Enqueue( sample );
                PruneSamples();
            }

            void PruneSamples()
            {
                _samples.Prune( _maxQueuedSamples );
            }

            public void PurgeSamples()
            {
                _samples.Purge(); 
            }
        }

        #endregion Sampler
    }
}
