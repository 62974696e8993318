namespace Dratavo.Radium.Voice.Audio.Providers
{
    using System;
    using DratavoAudioManager.Common;
    using DratavoAudioManager.Common.Interfaces;
    using DratavoAudioManager.Common.Structures;

    /// <summary>
    /// Wave16ToSampleProvider - converts 16 bit PCM into 32 bit floating point samples
    /// </summary>
    public class Wave16ToSampleProvider : ISampleProvider
    {
        private readonly IWaveProvider sourceProvider;
        private readonly WaveFormat waveFormat;
        private byte[] sourceBuffer;
        private float gainFactor;

        public float GainFactor
        {
            get
            {
                return this.gainFactor;
            }

            set
            {
                this.gainFactor = value;
            }
        }

        public float GainDb
        {
            get
            {
                return 20f * (float)Math.Log10(this.GainFactor);
            }

            set
            {
                this.GainFactor = (float)Math.Pow(10, 0.05 * value);
            }
        }

        /// <summary>
        /// Initialises a new instance of the Wave16ToSampleProvider class
        /// </summary>
        /// <param name="sourceProvider">Source Wave Provider</param>
        /// <exception cref="ArgumentException">Thrown if source provider is not PCM or if it's not 16 bit</exception>
        public Wave16ToSampleProvider(IWaveProvider sourceProvider)
        {
            if (sourceProvider.WaveFormat.Encoding != WaveFormatEncoding.Pcm)
            {
                throw new ArgumentException("Input wave provider must be PCM");
            }

            if (sourceProvider.WaveFormat.BitsPerSample != 16)
            {
                throw new ArgumentException("Input wave provider must be 16 bit");
            }

            // Output is 32-bit IEEE float with the source sample rate and channel count.
            this.waveFormat = WaveFormat.CreateIeeeFloatWaveFormat(sourceProvider.WaveFormat.SampleRate, sourceProvider.WaveFormat.Channels);
            this.sourceProvider = sourceProvider;
            // 0 dB sets GainFactor to 1, so samples pass unchanged until the gain is set.
            this.GainDb = 0.0f;
        }

        /// <summary>
        /// Reads floats from this sample stream
        /// </summary>
        /// <param name="buffer">The buffer to read into</param>
        /// <param name="offset">Offset within buffer</param>
        /// <param name="count">Samples required</param>
        /// <returns>Number of samples read</returns>
        public int Read(float[] buffer, int offset, int count)
        {
            // The requested float count becomes a byte count, at two bytes per 16-bit sample.
            int waveBufferCount = count * 2;
            this.sourceBuffer = BufferHelpers.Ensure(this.sourceBuffer, waveBufferCount);
            int bytesRead = this.sourceProvider.Read(this.sourceBuffer, 0, waveBufferCount);
            int outputIndex = offset;
            for (int index = 0; index < bytesRead; index += 2)
            {
                short sample = BitConverter.ToInt16(this.sourceBuffer, index);
                // Dividing by 32767 maps 32767 to 1.0 and -32768 to about -1.00003.
                float sample32 = sample / 32767f;
                // Gain is applied with no limiting, so with gain above 1 the output can exceed ±1.
                buffer[outputIndex++] = sample32 * this.GainFactor;
            }

            // Converts the byte count back to a sample count.
            return bytesRead / 2;
        }

        /// <summary>
        /// Gets the WaveFormat
        /// </summary>
        public WaveFormat WaveFormat
        {
            get { return this.waveFormat; }
        }
    }
}
