/*
 * Converts a 32-bit IEEE float sample stream into 16-bit PCM bytes for a consumer reading through
 * IWaveProvider. Each Read pulls floats from the source, scales them by the shared gain (or zero
 * when muted), softens peaks in SoftClip and packs the results as shorts into the caller's byte
 * array. Gain and mute live in this provider alone. GainFactor, GainDb and both nested volume
 * controllers read and write that same state, so a change made through any of them takes effect on
 * the next Read.
 */
namespace Dratavo.Radium.Voice.Audio.Providers
{
    using System;
    using DratavoAudioManager.Common;
    using DratavoAudioManager.Common.Interfaces;
    using DratavoAudioManager.Common.Structures;

    /// <summary>
    /// SampleToWaveProvider - converts 32 bit float into 16 bit PCM
    /// Results in slight audio degradation due to conversion back to 16 bit
    /// Please only use it when you need to write to WAV, MP3, or other 16 bit
    /// destinations
    /// </summary>
    public class SampleToWave16Provider : IWaveProvider
    {
        private readonly ISampleProvider sourceProvider;
        private readonly WaveFormat waveFormat;
        /// <summary>
        /// Reused across Read calls; each call passes it to BufferHelpers.Ensure with that call's
        /// sample count.
        /// </summary>
        private float[] sourceBuffer;
        private bool isMuted;
        /// <summary>
        /// Linear multiplier applied to every sample; GainDb is only a logarithmic view of this
        /// value.
        /// </summary>
        private float gainFactor;

        /// <summary>
        /// Initialises a new instance of the SampleToWaveProvider class
        /// </summary>
        /// <param name="sourceProvider">Source Wave Provider</param>
        /// <exception cref="ArgumentException">Thrown if source provider is not IEEE float or if it's not 32 bit</exception>
        public SampleToWave16Provider(ISampleProvider sourceProvider)
        {
            if (sourceProvider.WaveFormat.Encoding != WaveFormatEncoding.IeeeFloat)
            {
                throw new ArgumentException("Input wave provider must be IEEE float", "sourceProvider");
            }

            if (sourceProvider.WaveFormat.BitsPerSample != 32)
            {
                throw new ArgumentException("Input wave provider must be 32 bit", "sourceProvider");
            }

            // The output keeps the source's sample rate and channel count and changes only the
            // sample width to 16 bits.
            this.waveFormat = new WaveFormat(sourceProvider.WaveFormat.SampleRate, 16, sourceProvider.WaveFormat.Channels);
            this.sourceProvider = sourceProvider;
            // Sets gainFactor to 1 (10^0); without this the field would stay at its default of 0
            // and every sample would come out silent.
            this.GainDb = 0.0f;
        }

        /// <summary>
        /// Reads bytes from this wave stream
        /// </summary>
        /// <param name="destBuffer">The destination buffer</param>
        /// <param name="offset">Offset into the destination buffer</param>
        /// <param name="numBytes">Number of bytes required</param>
        /// <returns>Number of bytes read.</returns>
        public int Read(byte[] destBuffer, int offset, int numBytes)
        {
            // Each 16-bit output sample takes two bytes, so an odd byte request is rounded down
            // (e.g. 9 bytes asks for 4 samples).
            var sampleCount = numBytes / 2;
            this.sourceBuffer = BufferHelpers.Ensure(this.sourceBuffer, sampleCount);
            int samplesRead = this.sourceProvider.Read(this.sourceBuffer, 0, sampleCount);
            // WaveBuffer exposes destBuffer as shorts, so outIndex counts shorts rather than
            // bytes.
            WaveBuffer waveBuffer = new WaveBuffer(destBuffer);
            // Muting uses a factor of 0, so the samples read are still written out as zeros and
            // the returned count is unchanged.
            float factor = this.IsMuted ? 0 : this.GainFactor;
            var outIndex = offset / 2;
            for (int n = 0; n < samplesRead; n++)
            {
                float sample16 = this.sourceBuffer[n] * factor;
                sample16 = SoftClip(sample16);
                waveBuffer.ShortBuffer[outIndex++] = (short)(sample16 * 32767);
            }

            // Reports bytes written, which can be fewer than numBytes when the source returns
            // fewer samples.
            return samplesRead * 2;
        }

        /// <summary>
        /// Compresses peaks above the threshold and limits the sample to the valid range
        /// </summary>
        /// <param name="sample">Sample value</param>
        /// <returns>Limited sample value</returns>
        private static float SoftClip(float sample)
        {
            // Worked case: a sample of 1.0 passes only this first test, becoming (1.0 + 0.9313226)
            // / 2 = 0.9656613, which the later tests and the final clamp leave as it is.
            if (sample > 0.9313226f)
            {
                sample = (sample + 0.9313226f) / 2f;
            }

            if (sample > 0.9778887f)
            {
                sample = (sample + 0.9778887f) / 2f;
            }

            if (sample > 0.9872019f)
            {
                sample = (sample + 2.9616058f) / 4f;
            }

            if (sample < -0.9313226f)
            {
                sample = (sample - 0.9313226f) / 2f;
            }

            if (sample < -0.9778887f)
            {
                sample = (sample - 0.9778887f) / 2f;
            }

            if (sample < -0.9872019f)
            {
                sample = (sample - 2.9616058f) / 4f;
            }

            // The hard clamp bounds the result so that multiplying by 32767 in Read always fits in
            // a short before the cast.
            if (sample > 0.99651515f)
            {
                sample = 0.99651515f;
            }

            if (sample < -0.99651515f)
            {
                sample = -0.99651515f;
            }

            return sample;
        }

        /// <summary>
        /// Gets the WaveFormat
        /// </summary>
        public WaveFormat WaveFormat
        {
            get { return this.waveFormat; }
        }

        public bool IsMuted
        {
            get
            {
                return this.isMuted;
            }

            set
            {
                this.isMuted = value;
            }
        }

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
                // The inverse of the GainDb setter; a GainFactor of 0, as set through
                // LinearVolume, makes Math.Log10 return negative infinity.
                return 20f * (float)Math.Log10(this.GainFactor);
            }

            set
            {
                this.GainFactor = (float)Math.Pow(10, 0.05 * value);
            }
        }

        public IVolumeController LinearVolume
        {
            get
            {
                // Every access returns a new controller, but it holds no state of its own beyond
                // the owner, so all controllers act on the same gain and mute.
                return new LinearVolumeController(this);
            }
        }

        public IVolumeController DbVolume
        {
            get
            {
                return new DecibelVolumeController(this);
            }
        }

        internal class LinearVolumeController : IVolumeController
        {
            private readonly SampleToWave16Provider owner;

            public LinearVolumeController(SampleToWave16Provider owner)
            {
                this.owner = owner;
            }

            public float Volume
            {
                get
                {
                    return this.owner.GainFactor;
                }

                set
                {
                    this.owner.GainFactor = value;
                }
            }

            public bool IsMuted
            {
                get
                {
                    return this.owner.IsMuted;
                }

                set
                {
                    this.owner.IsMuted = value;
                }
            }

            public void Dispose()
            {
            }
        }

        internal class DecibelVolumeController : IVolumeController
        {
            private readonly SampleToWave16Provider owner;

            public DecibelVolumeController(SampleToWave16Provider owner)
            {
                this.owner = owner;
            }

            public float Volume
            {
                get
                {
                    // Maps dB onto a 0–1 style scale: 0 dB reads as 0.5, and -15 dB and +15 dB
                    // read as 0 and 1.
                    return ((this.owner.GainDb / 30f) + 0.5f);
                }

                set
                {
                    // Inverse of the getter: a Volume of 1.0 gives (1.0 - 0.5) * 30 = +15 dB,
                    // which GainDb turns into a factor of about 5.62.
                    this.owner.GainDb = ((value - 0.5f) * 30.0f);
                }
            }

            public bool IsMuted
            {
                get
                {
                    return this.owner.IsMuted;
                }

                set
                {
                    this.owner.IsMuted = value;
                }
            }

            public void Dispose()
            {
            }
        }
    }
}
