using System;

namespace Dratavo.Common
{
    /// <summary>
    /// Utility class for managing samples and calculating statistics. 
    /// </summary>
    public sealed class SequenceStats
    {
        /// <summary>
        /// Running statistics in constant memory using Welford's method, so no samples are stored.
        /// </summary>
        int _n;
    	double _min, _max;
        double _mean, _m2;

        /// <summary>
        /// Adds a sample.
        /// </summary>
        public void Add( double sample )
        {
            _n++;

            if( _n == 1 )
            {
                // First sample sets both min and max.
                _min = _max = sample;
            }
            else
            {
                // Adjust running max or min, if required.
                if( sample > _max )
                    _max = sample;
                else if( sample < _min )
                    _min = sample;
            }

            // Calculate a running variance.
            double delta = sample - _mean;
            _mean += delta / _n;
            // Uses the mean both before and after the update; e.g. samples 2 then 4 give mean 3
            // and _m2 2, so variance 2.
            _m2 += delta * (sample - _mean);
        }

        /// <summary>
        /// Resets statistics data.
        /// </summary>
        public void Reset()
        {
            _n = 0;
            // After a reset, Min, Max and Mean read 0 until the next sample, the same as with no
            // samples.
            _min = _max = 0;
            _mean = _m2 = 0;
        }

        /// <summary>
        /// Gets the number of samples.
        /// </summary>
        public int Count
        {
            get { return _n; }
        }

        /// <summary>
        /// Gets the lowest sample value.
        /// </summary>
        public double Min
        {
            get { return _min; }
        }

        /// <summary>
        /// Gets the highest sample value.
        /// </summary>
        public double Max
        {
            get { return _max; }
        }

        /// <summary>
        /// Gets the average sample value.
        /// </summary>
        public double Mean
        {
            get { return _mean; }
        }

        /// <summary>
        /// Gets the variance between all samples.
        /// </summary>
        public double Variance
        {
            get 
            { 
                // Sample variance divides by n-1, so fewer than two samples give 0 instead of a
                // division by zero.
                if( Count <= 1 )
                {
                    return 0;
                }

                return _m2 / (Count - 1); 
            }
        }

        /// <summary>
        /// Gets the standard deviation of all samples.
        /// </summary>
        public double StdDev
        {
            get { return Math.Sqrt( Variance ); }
        }

        /// <see cref="Object.ToString"/>
        public override string ToString()
        {
            return string.Format( 
                "Count: {0}, Min: {1}, Max: {2}, Avg: {3}, StdDev: {4}", 
                Count, Min, Max, Mean, StdDev );
        }
    }
}
