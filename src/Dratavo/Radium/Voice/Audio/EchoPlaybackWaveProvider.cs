namespace Dratavo.Radium.Voice.Audio
{
    using System;
    using System.Diagnostics;
    using Dratavo.Common;
    using Dratavo.Common.Base;
    using Dratavo.Radium.Voice.Audio.WebRtc;
    using DratavoAudioManager.Common.Interfaces;
    using DratavoAudioManager.Common.Structures;
    using DratavoAudioManager.Common;

    /// <summary>
    /// Defines the echo playback wave provider.
    /// </summary>
    public class EchoPlaybackWaveProvider : IWaveProvider
    {
        /// <summary>
        /// The size in bytes of a frame handed to the echo canceller.
        /// </summary>
        private const int FrameSize = 320;

        /// <summary>
        /// The provider we're reading playback audio from.
        /// </summary>
        private readonly IWaveProvider _sourceProvider;

        /// <summary>
        /// A timer recording the time between the beginning of playback and the first read call.
        /// </summary>
        private readonly Stopwatch _timer;

        /// <summary>
        /// Gets a value indicating whether we're waiting for the playback to start.
        /// </summary>
        private bool _needsInit;

        /// <summary>
        /// Initializes a new instance of the <see cref="EchoPlaybackWaveProvider"/> class.
        /// Creates a new instance of the echo wave provider
        /// </summary>
        /// <param name="sourceProvider">
        /// The source Provider.
        /// </param>
        /// <exception cref="ArgumentException">
        /// Thrown when the source doesn't provide 16 bit PCM.
        /// </exception>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public EchoPlaybackWaveProvider(IWaveProvider sourceProvider)
        {
            this._timer = new Stopwatch();
            this._sourceProvider = sourceProvider;
            // Only 16-bit PCM is accepted, since the 320-byte frames sent to the canceller assume
            // 2-byte samples.
            if (sourceProvider.WaveFormat.Encoding != WaveFormatEncoding.Pcm)
            {
                throw new ArgumentException("Can only process PCM");   
            }

            if (sourceProvider.WaveFormat.BitsPerSample != 16)
            {
                throw new ArgumentException("Can only process " + 16 + " bit PCM");
            }

            // The canceller is set up with the playback format before any Read.
            WebRtcProvider.Initialize(sourceProvider.WaveFormat);
        }

        /// <summary>
        /// Gets the our configured WaveFormat.
        /// </summary>
        /// <value>The WaveFormat.</value>
        public WaveFormat WaveFormat
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return this._sourceProvider.WaveFormat;
            }
        }

        /// <summary>
        /// Resets the playback time management of the echo cancellation algorithm.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ResetPlaybackTime()
        {
            this._timer.Restart();
            this._needsInit = true;
            EchoCancellationConnector.EchoFirstRead = false;
        }

        /// <summary>
        /// Gets decoded audio from our playback buffer.
        /// </summary>
        /// <param name="buffer">The data buffer in which to write the waveform data.</param>
        /// <param name="offset">The offset into the buffer where to write the first byte.</param>
        /// <param name="count">The number of requested bytes.</param>
        /// <returns>The number of bytes actually read.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public int Read(byte[] buffer, int offset, int count)
        {
            if (this._needsInit)
            {
                this._needsInit = false;
                this._timer.Stop();
                // This is the time from ResetPlaybackTime to the first read after it.
                var nullTime = this._timer.ElapsedMilliseconds;
                var eventTime = 0; // should never be negative
                // 40 ms is subtracted, with a floor of 0: 100 ms reports 60, and 30 ms reports 0.
                // The console line shows the raw value.
                if (nullTime > 40)
                {
                    eventTime = (int)nullTime - 40;
                }

                if (this.SkewCalcuated != null)
                {
                    this.SkewCalcuated(this, new CEventArgs<int>(eventTime));
                    Console.WriteLine("Playback skew that was reported to EchoCanceller: " + nullTime);
                }

                // This is set even when nobody handles SkewCalcuated, which lets UpdateEchoLatency
                // use the skews.
                EchoCancellationConnector.EchoFirstRead = true;
            }

            // The start time is stamped 40 ms ahead of now.
            var start = DateTime.UtcNow.AddMilliseconds(40);

            var bytes = this._sourceProvider.Read(buffer, offset, count);

            if (BaseSingleton<VoiceManager>.Instance.PlaybackMuted)
            {
                // Muting clears the buffer after the read, so the source still drains and the
                // canceller sees the same silence the speakers play.
                Array.Clear(buffer, offset, count);
            }

            if (this.AnalyzeStarted != null)
            {
                this.AnalyzeStarted(this, new CEventArgs<DateTime, DateTime>(start, DateTime.UtcNow));
            }
            
            // Only whole 320-byte frames of the requested count are analysed. For example, count
            // 1000 gives 3 frames, and the last 40 bytes are not analysed.
            for (var x = 0; x < count / FrameSize; x++)
            {
                var frameOffset = offset + x * FrameSize;
                // Each frame is copied into its own array for the canceller.
                var frameBytes = new byte[FrameSize];

                Buffer.BlockCopy(buffer, frameOffset, frameBytes, 0, FrameSize);
                WebRtcProvider.AnalyzeStreamReverse(frameBytes);
            }

            return bytes;
        }

        /// <summary>
        /// Event fired when the analyze method is called.
        /// Fired after data is processed by the media engine, Values represent start and end dates.
        /// </summary>
        public event EventHandler<CEventArgs<DateTime, DateTime>> AnalyzeStarted;

        /// <summary>
        /// Fired when we've calcuated the skew that echo cancel uses to determine our end to end transmission latency
        /// </summary>
        public event EventHandler<CEventArgs<int>> SkewCalcuated;
    }
}
