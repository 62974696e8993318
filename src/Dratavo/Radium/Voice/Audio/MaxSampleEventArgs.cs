namespace Dratavo.Radium.Voice.Audio {
    using System;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Eventargs for calls to MaxSample
    /// </summary>
    public class MaxSampleEventArgs : EventArgs {
        private float _maxSample;

        private float _minSample;

        /// <summary>
        /// Parameters come min first, max second, the reverse of the assignment order below. Values
        /// are stored as given, with no check that minValue is at most maxValue.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [DebuggerStepThrough]
        /// <summary>
        /// Initializes a new instance of the MaxSampleEventArgs class
        /// </summary>
        /// <param name="minValue">The minimum value to report</param>
        /// <param name="maxValue">The maximum value to report</param>
        public MaxSampleEventArgs(float minValue, float maxValue) {
            MaxSample = maxValue;
            MinSample = minValue;
        }

        /// <summary>
        /// Gets the maximum value recorded within the buffer
        /// </summary>
        public float MaxSample {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return _maxSample;
            }

            // Private setters fix both values once the constructor returns, so every handler given
            // the same instance sees the same pair.
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set {
                _maxSample = value;
            }
        }

        /// <summary>
        /// Gets the minimum value recorded within the buffer
        /// </summary>
        public float MinSample {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return _minSample;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private set {
                _minSample = value;
            }
        }
    }
}
