namespace Dratavo.Radium.Voice.Audio {
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Static class for methods which operate or generate IList
    /// </summary>
    public static class MyListExtensions {
        /// <summary>
        /// An empty list gives NaN (0/0). Example: {1, 3} gives sqrt((1 + 9) / 2) ≈ 2.236.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        /// <summary>
        /// Calculate the RMS (The root mean square is a statistical measure
        /// of the magnitude of a varying quantity.)
        /// </summary>
        /// <param name="values">Values used for the calculation</param>
        /// <returns></returns>
        public static float RootMeanSquare(this List<float> values) {
            var sum = 0f;
            int i, n = values.Count;
            for (i = 0; i < n; i++) {
                sum += values[i] * values[i];
            }
            return (float)Math.Sqrt(sum / n);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        /// <summary>
        /// Calculate the energy
        /// </summary>
        /// <param name="values">Values used for the calculation</param>
        /// <returns></returns>
        public static float Energy(this List<float> values) {
            // Starting at zero makes the first sample count its full square: {1, 3} gives ((1-0)²
            // + (3-1)²) / 2 = 2.5.
            var prev = 0f;
            var sum = 0.0;
            foreach (var value in values) {
                double temp = value - prev;
                temp *= temp;
                prev = value;
                sum += temp;
            }
            // Divides by Count, so an empty list gives NaN.
            return (float)(sum / values.Count);
        }
    }
}
