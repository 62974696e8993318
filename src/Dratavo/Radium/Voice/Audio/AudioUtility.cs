/*
 * Reshapes buffers of 16-bit samples in place so that a decoded frame starts or ends near silence
 * instead of jumping. FadeInSamples walks forward from the first sample and TrailOffSamples walks
 * backward from the last. Each overwrites samples with a ramp that starts at 0 and grows by a
 * fixed step, until the next ramp value would reach the original signal. The ramp's direction
 * follows the sign of the edge sample. Its step comes from GetMin or GetMax through GetPositive,
 * so a higher level spread over fewer samples gives a steeper ramp. Both methods need a non-empty,
 * even byte length, because they read samples as byte pairs with BitConverter.
 */
namespace Dratavo.Radium.Voice.Audio
{
    using System;

    /// <summary>
    /// Helpers for shaping buffers of 16 bit audio samples.
    /// </summary>
    public class AudioUtility
    {
        /// <summary>
        /// Gets the low point of a buffer of audio.
        /// </summary>
        /// <param name="b">The buffer in question.</param>
        /// <returns>The low point.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static short GetMin(byte[] b)
        {
            // Starts at the largest short so that any non-negative sample lowers it; an empty
            // buffer returns short.MaxValue.
            var min = short.MaxValue;

            for (var u = 0; u < b.Length; u += 2)
            {
                var n = BitConverter.ToInt16(b, u);

                // Negative samples count as 0. One negative sample therefore makes the result 0;
                // otherwise the result is the smallest non-negative level.
                if (n < 0) { n = 0; }

                min = Math.Min(min, n);
            }

            return min;
        }

        /// <summary>
        /// Gets the high point of a buffer of audio.
        /// </summary>
        /// <param name="b">The buffer to check.</param>
        /// <returns>The high point of the audio.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static short GetMax(byte[] b)
        {
            // Starts at the smallest short; an empty buffer returns short.MinValue.
            var max = short.MinValue;

            for (var u = 0; u < b.Length; u += 2)
            {
                var n = BitConverter.ToInt16(b, u);

                // Mirror of GetMin: positive samples count as 0, so the result is never above 0.
                // It is the negative sample nearest zero only when every sample is negative.
                if (n > 0) { n = 0; }

                max = Math.Max(max, n);
            }
            
            return max;
        }

        /// <summary>
        /// Gets a short that represents the absolute positive value.
        /// </summary>
        /// <param name="s">The value to normalize.</param>
        /// <returns>A positive value indicating an absolute number.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static short GetPositive(short s)
        {
            // Math.Abs throws OverflowException for short.MinValue because +32768 does not fit in
            // a short. The value is first moved to -32767, which gives 32767.
            if (s == short.MinValue)
            {
                s = short.MinValue + 1;
            }

            return Math.Abs(s);
        }

        /// <summary>
        /// Fades in a buffer of audio.
        /// </summary>
        /// <param name="originalBuffer">The buffer to fade in.</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void FadeInSamples(byte[] originalBuffer)
        {
            // Counts one step per 16-bit sample; the step size never drops below 16.
            var numberOfSteps = originalBuffer.Length / 2;
            short stepSize = 16;
            
            var firstByte = BitConverter.ToInt16(originalBuffer, 0);

            // this is ugly, what can we do
            short value = 0;

            if (firstByte >= 0)
            {
                var lowEnd = GetPositive(GetMin(originalBuffer));
                // Ceiling division of the level by the sample count. Example: four samples of 100
                // give lowEnd 100 and (100 + 3) / 4 = 25, so stepSize is 25 rather than 16.
                stepSize = Math.Max(stepSize, (short)((lowEnd + numberOfSteps - 1) / numberOfSteps));
            
                for (var u = 0; u < originalBuffer.Length; u += 2)
                {
                    var n = BitConverter.ToInt16(originalBuffer, u);
                    // Stops once the next ramp value would reach the original sample, and leaves
                    // the rest untouched. Continuing the example, the samples become 0, 25 and 50.
                    // At the fourth sample 75 + 25 >= 100 ends the loop, so the buffer reads 0,
                    // 25, 50, 100. A first sample of 0, or any negative sample, ends the ramp at
                    // once.
                    if (value + stepSize >= n)
                    {
                        break;
                    }

                    var newBytes = BitConverter.GetBytes(value);
                    originalBuffer[u] = newBytes[0];
                    originalBuffer[u + 1] = newBytes[1];

                    value += stepSize;
                }
            }
            else
            {
                // For a negative start the ramp runs downward from 0. GetMax yields 0 whenever any
                // sample is non-negative, and stepSize then stays 16.
                var lowEnd = GetPositive(GetMax(originalBuffer));
                stepSize = Math.Max(stepSize, (short)((lowEnd + numberOfSteps - 1) / numberOfSteps));

                for (var u = 0; u < originalBuffer.Length; u += 2)
                {
                    var n = BitConverter.ToInt16(originalBuffer, u);

                    // Ends when the next downward value would reach the sample or pass it toward
                    // zero; a positive sample always ends it.
                    if (value - stepSize <= n)
                    {
                        break;
                    }

                    var newBytes = BitConverter.GetBytes(value);
                    originalBuffer[u] = newBytes[0];
                    originalBuffer[u + 1] = newBytes[1];

                    value -= stepSize;
                }
            }
        }

        /// <summary>
        /// Trails off the end of a buffer of audio.
        /// </summary>
        /// <param name="originalBuffer">The buffer to trail off.</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void TrailOffSamples(byte[] originalBuffer)
        {
            var numberOfSteps = originalBuffer.Length / 2;
            short stepSize = 16;
            
            // The branch follows the sign of the final sample, because the ramp is written from
            // the end toward the start.
            var lastByte = BitConverter.ToInt16(originalBuffer, originalBuffer.Length - 2);

            short value = 0;

            if (lastByte >= 0)
            {
                var lowEnd = GetPositive(GetMin(originalBuffer));
                stepSize = Math.Max(stepSize, (short)((lowEnd + numberOfSteps - 1) / numberOfSteps));

                // Walks backward, so the last sample becomes 0 and earlier ones rise by stepSize.
                // It stops under the same rule as the fade-in.
                for (var u = originalBuffer.Length - 2; u >= 0; u -= 2)
                {
                    var n = BitConverter.ToInt16(originalBuffer, u);

                    if (value + stepSize >= n)
                    {
                        break;
                    }

                    var newBytes = BitConverter.GetBytes(value);
                    originalBuffer[u] = newBytes[0];
                    originalBuffer[u + 1] = newBytes[1];

                    value += stepSize;
                }
            }
            else
            {
                // As in the fade-in, the negative case ramps down from 0 and stops at the first
                // sample at or above the next value.
                var lowEnd = GetPositive(GetMax(originalBuffer));
                stepSize = Math.Max(stepSize, (short)((lowEnd + numberOfSteps - 1) / numberOfSteps));

                for (var u = originalBuffer.Length - 2; u >= 0; u -= 2)
                {
                    var n = BitConverter.ToInt16(originalBuffer, u);

                    if (value - stepSize <= n)
                    {
                        break;
                    }

                    var newBytes = BitConverter.GetBytes(value);
                    originalBuffer[u] = newBytes[0];
                    originalBuffer[u + 1] = newBytes[1];

                    value -= stepSize;
                }
            }
        }
    }
}
