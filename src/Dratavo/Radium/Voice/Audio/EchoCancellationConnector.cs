namespace Dratavo.Radium.Voice.Audio
{
    using Dratavo.Common;
    using Dratavo.Radium.Voice.Audio.WebRtc;
    using System.Diagnostics;
    
    /// <summary>
    /// This class is a static variable container that the echo cancellation plugin needs to monitor against internal state of the audio system
    /// </summary>
    public static class EchoCancellationConnector
    {
        /// <summary>
        /// Gets or sets the amount of echo milliseconds between when we transmit audio and it shows up in the render
        /// This value is set by the capture stream, and read by the render stream, ideally produces a 0 value as echo cancellation is setup once we stop the capture timer
        /// we still want to know what the true amount of delay in the device is so that we can anticipate the delay caused by the buffering mechanism
        /// </summary>
        public static int CaptureSkew { get; set; }

        /// <summary>
        /// Gets or sets the amount of echo milliseconds between when we get an audio sample and when it is rendered to the speakers, after that we can remove this from
        /// the capture skew to get our inherent latency
        /// </summary>
        public static int PlaybackSkew { get; set; }

        /// <summary>
        /// Gets or sets the echo latency.
        /// </summary>
        static int EchoLatency { get; set; }

        /// <summary>
        /// Timer recording the capture time.
        /// </summary>
        private static Stopwatch _echoTimer;

        /// <summary>
        /// The amount of echo latency we're overriding.
        /// </summary>
        static int _overrideEchoLatency;

        /// <summary>
        /// The echo capture latency.
        /// </summary>
        static int _latency;

        /// <summary>
        /// The echo playback latency.
        /// </summary>
        static int _renderLatency;

        /// <summary>
        /// Gets or sets the amount of echo milliseconds between when we transmit audio and it shows up in the render
        /// This value is set by the capture stream.
        /// </summary>
        public static int OverrideEchoLatency
        {
            get
            {
                return EchoCancellationConnector._overrideEchoLatency;
            }

            set
            {
                EchoCancellationConnector._overrideEchoLatency = value;
            }
        }

        /// <summary>
        /// Gets or sets the echo capture latency.
        /// </summary>
        public static int EchoCaptureLatency
        {
            get
            {
                return EchoCancellationConnector._latency;
            }

            set
            {
                EchoCancellationConnector._latency = value;
            }
        }

        /// <summary>
        /// Gets or sets the echo playback latency.
        /// </summary>
        public static int EchoPlaybackLatency
        {
            get
            {
                return EchoCancellationConnector._renderLatency;
            }

            set
            {
                EchoCancellationConnector._renderLatency = value;
            }
        }

        /// <summary>
        /// Gets or sets whether the echo plugin has been first read.
        /// This is used so that the callback which recieves adjusted PlaybackDelay values will begin recording echo state
        /// </summary>
        public static bool EchoFirstRead { get; set; } 

        /// <summary>
        /// Initializes a static instance of the <see cref="EchoCancellationConnector"/> class.
        /// </summary>
        static EchoCancellationConnector()
        {
            // -1 means "not measured yet". UpdateEchoLatency ignores the skews until both are 0 or
            // more.
            CaptureSkew = -1;
            PlaybackSkew = -1;
        }

        /// <summary>
        /// Grabs the timer object when the stream begins.
        /// </summary>
        /// <param name="timer">The object running the stopwatch.</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void CaptureStarted(Stopwatch timer)
        {
            // A running timer is kept. A new one is taken only when there is none or the old one
            // has stopped.
            if (EchoCancellationConnector._echoTimer == null || !EchoCancellationConnector._echoTimer.IsRunning)
            {
                EchoCancellationConnector._echoTimer = timer;
            }
        }

        /// <summary>
        /// Also seems to be called to update the algorithm latency value, which the plugin needs to sync these apple to apples style
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void UpdateEchoLatency()
        {
            // Don't do this if we are overridng the echo latency.
            if (EchoCancellationConnector.OverrideEchoLatency > 0)
            {
                // A positive override leaves whatever delay was set last in place.
                return;
            }

            var timer = _echoTimer;
            if (timer != null)
            {
                // Stopping freezes the capture latency at the time since capture started. Later
                // calls reread the same value until a new timer arrives.
                timer.Stop();
                EchoCaptureLatency = (int)timer.ElapsedMilliseconds;
            }

            // If the skews aren't ready, EchoLatency keeps its value from the last successful
            // calculation (0 at first).
            if (EchoCancellationConnector.PlaybackSkew >= 0 && EchoCancellationConnector.CaptureSkew >= 0 && EchoCancellationConnector.EchoFirstRead)
            {
                // capture skew should equal 0 ULTIMATELY, but the longer this remains invalid, the more the skew will have impact on our algorithm
                EchoCancellationConnector.EchoLatency = EchoCancellationConnector.CaptureSkew - EchoCancellationConnector.PlaybackSkew;

                // 40 ms is taken off, with a floor of 0. For example, capture skew 150 and
                // playback skew 60 give 90 - 40 = 50.
                if (EchoCancellationConnector.EchoLatency < 40)
                {
                    EchoCancellationConnector.EchoLatency = 0;
                }
                else
                {
                    EchoCancellationConnector.EchoLatency = EchoCancellationConnector.EchoLatency - 40;
                }

            }

            var latency = EchoCancellationConnector.EchoPlaybackLatency + EchoCancellationConnector.EchoCaptureLatency;

            // The base has a floor of 80 ms. For example, playback 20 + capture 30 = 50 becomes
            // 80, and adding 50 of echo latency passes 130 to the canceller.
            if (latency < 80)
            {
                latency = 80;
            }

            var echoLatency = latency + EchoCancellationConnector.EchoLatency;

            AdjustEchoLatency(echoLatency);
        }

        /// <summary>
        /// Adjust the echo latency to the given value.
        /// </summary>
        /// <param name="newLatency">The amount of latency to override.</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void AdjustEchoLatency(int newLatency)
        {
            // The shared constant and the canceller's delay are updated together so they agree.
            AudioConstants.EchoLatency = newLatency;
            WebRtcProvider.SetDelay(newLatency);
        }
    }
}
