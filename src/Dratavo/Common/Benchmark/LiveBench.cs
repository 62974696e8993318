/*
 * Measures how long an action or function takes. Both Run overloads check their arguments, call
 * the delegate warmup times without timing it, then time each of the iterations calls with its own
 * Stopwatch while an outer Stopwatch times the whole loop. Compute sorts the tick samples in place
 * and turns them into mean, population standard deviation, min, max and rounded-index percentiles
 * in nanoseconds. BenchResult holds those figures and derives throughput from the total time.
 */
namespace Dratavo.Common.Benchmark
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// Times repeated runs of an action or function after a warmup
    /// and reports summary statistics of the per-iteration timings.
    /// </summary>
    public static class LiveBench
    {
        #region Fields

        /// <summary>
        /// Receives each result of the Func overload, so every call's value is stored rather than
        /// discarded.
        /// </summary>
        private static volatile object _sink;

        #endregion Fields

        #region Methods

        public static BenchResult Run(string name, int iterations, Action action, int warmup = 100)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            if (iterations <= 0) throw new ArgumentOutOfRangeException(nameof(iterations));
            if (warmup < 0) throw new ArgumentOutOfRangeException(nameof(warmup));

            // Warmup calls are not timed; a warmup of 0 skips them.
            for (int i = 0; i < warmup; i++)
                action();

            long[] times = new long[iterations];
            Stopwatch total = Stopwatch.StartNew();

            for (int i = 0; i < iterations; i++)
            {
                // Each sample includes Stopwatch start and stop overhead, and the outer total also
                // covers loop and array work, so TotalMs can exceed the sum of the samples.
                Stopwatch sw = Stopwatch.StartNew();
                action();
                sw.Stop();
                times[i] = sw.ElapsedTicks;
            }

            total.Stop();

            return Compute(name, times, total.ElapsedTicks);
        }

        public static BenchResult Run<T>(string name, int iterations, Func<T> func, int warmup = 100)
        {
            if (func == null) throw new ArgumentNullException(nameof(func));
            if (iterations <= 0) throw new ArgumentOutOfRangeException(nameof(iterations));
            if (warmup < 0) throw new ArgumentOutOfRangeException(nameof(warmup));

            for (int i = 0; i < warmup; i++)
                _sink = func();

            long[] times = new long[iterations];
            Stopwatch total = Stopwatch.StartNew();

            for (int i = 0; i < iterations; i++)
            {
                Stopwatch sw = Stopwatch.StartNew();
                _sink = func();
                sw.Stop();
                times[i] = sw.ElapsedTicks;
            }

            total.Stop();

            return Compute(name, times, total.ElapsedTicks);
        }

        private static BenchResult Compute(string name, long[] samplesTicks, long totalTicks)
        {
            // Sorting in place lets min, max and percentiles be read by index; the array passed in
            // is reordered.
            Array.Sort(samplesTicks);

            // Converts ticks using Frequency: at 10,000,000 ticks per second, one tick is 100 ns.
            double nsPerTick = 1e9 / Stopwatch.Frequency;
            int n = samplesTicks.Length;

            double sum = 0;
            for (int i = 0; i < n; i++)
                sum += samplesTicks[i];
            double meanTicks = sum / n;

            double sumSq = 0;
            for (int i = 0; i < n; i++)
            {
                double d = samplesTicks[i] - meanTicks;
                sumSq += d * d;
            }
            // Dividing by n, not n - 1, gives the population standard deviation; a single sample
            // yields 0.
            double stdDevTicks = Math.Sqrt(sumSq / n);

            double minNs = samplesTicks[0] * nsPerTick;
            double maxNs = samplesTicks[n - 1] * nsPerTick;
            double p50Ns = PercentileSorted(samplesTicks, 0.50) * nsPerTick;
            double p95Ns = PercentileSorted(samplesTicks, 0.95) * nsPerTick;
            double p99Ns = PercentileSorted(samplesTicks, 0.99) * nsPerTick;

            // Ticks times 1000 over Frequency: 25,000,000 ticks at 10,000,000 per second is 2500
            // ms.
            double totalMs = totalTicks * 1000.0 / Stopwatch.Frequency;

            return new BenchResult(
                name,
                n,
                totalMs,
                meanTicks * nsPerTick,
                stdDevTicks * nsPerTick,
                minNs,
                p50Ns,
                p95Ns,
                p99Ns,
                maxNs);
        }

        /// <summary>
        /// Picks index round((n - 1) * p) from a sorted array. With 100 samples, p = 0.95 gives
        /// 94.05, so index 94, and p = 0.99 gives 98.01, so index 98. Math.Round rounds a .5 index
        /// to the even neighbour. An empty array returns 0, though Compute never passes one because
        /// iterations must be positive.
        /// </summary>
        private static double PercentileSorted(long[] sorted, double p)
        {
            if (sorted.Length == 0) return 0;
            if (p <= 0) return sorted[0];
            if (p >= 1) return sorted[sorted.Length - 1];

            double fIdx = (sorted.Length - 1) * p;
            int idx = (int)Math.Round(fIdx);
            if (idx < 0) idx = 0;
            if (idx >= sorted.Length) idx = sorted.Length - 1;

            return sorted[idx];
        }

        #endregion Methods
    }

    /// <summary>
    /// Immutable result; the internal constructor means only code in this assembly creates it.
    /// </summary>
    public sealed class BenchResult
    {
        #region Constructors

        internal BenchResult(
            string name,
            int iterations,
            double totalMs,
            double meanNs,
            double stdDevNs,
            double minNs,
            double p50Ns,
            double p95Ns,
            double p99Ns,
            double maxNs)
        {
            this.Name = name;
            this.Iterations = iterations;
            this.TotalMs = totalMs;
            this.MeanNs = meanNs;
            this.StdDevNs = stdDevNs;
            this.MinNs = minNs;
            this.P50Ns = p50Ns;
            this.P95Ns = p95Ns;
            this.P99Ns = p99Ns;
            this.MaxNs = maxNs;
            // Throughput from total wall time: 1000 iterations in 2 ms gives 1000 / 0.002 =
            // 500,000 ops/s. A total of zero yields 0 instead of infinity.
            this.OpsPerSec = totalMs <= 0 ? 0 : iterations / (totalMs / 1000.0);
        }

        #endregion Constructors

        #region Properties

        public string Name { get; }

        public int Iterations { get; }

        public double TotalMs { get; }

        public double MeanNs { get; }

        public double StdDevNs { get; }

        public double MinNs { get; }

        public double P50Ns { get; }

        public double P95Ns { get; }

        public double P99Ns { get; }

        public double MaxNs { get; }

        public double OpsPerSec { get; }

        #endregion Properties

        #region Methods

        public override string ToString()
        {
            // Nanosecond figures are rounded to whole numbers and the total to two decimals, using
            // the current culture.
            return $"{Name}: N={Iterations}, total={TotalMs:F2}ms, " +
                   $"mean={MeanNs:F0}ns, sd={StdDevNs:F0}ns, " +
                   $"p50={P50Ns:F0}ns, p95={P95Ns:F0}ns, p99={P99Ns:F0}ns, " +
                   $"min={MinNs:F0}ns, max={MaxNs:F0}ns, ops/s={OpsPerSec:F0}";
        }

        #endregion Methods
    }
}
