namespace Dratavo.Radium.Voice.Audio
{
    using Dratavo.Common;
    using Dratavo.Common.Threading;
    using Dratavo.Logging;
    using Dratavo.Radium.Voice.Audio.Codecs;
    using Dratavo.Radium.Voice.Audio.Providers;
    using Dratavo.Radium.Voice.Net;
    using NorsaRex.Contracts;
    using DratavoAudioManager.Common;
    using DratavoAudioManager.Common.Structures;
    using System;
    using System.Diagnostics;
    
    /// <summary>
    /// Maintains an internal state for incoming audio from a user.
    /// </summary>
    public class AudioSource : IAudioSource, IDisposable
    {
        /// <summary>
        /// The buffered wave provider we're giving audio to.
        /// </summary>
        private BufferedWaveProvider _bufferedWaveProvider;
        
        /// <summary>
        /// The codec to decode audio with.
        /// </summary>
        private readonly IVoiceCodec _codec;
        
        /// <summary>
        /// The object providing a jitter buffer for the audio.
        /// </summary>
        private readonly JitterBuffer _jitterBuffer;
        
        /// <summary>
        /// The object providing our output for this audio.
        /// </summary>
        private readonly VoiceSampleProvider _mixerSampleProvider;
        
        /// <summary>
        /// The object adding our audio to the output.
        /// </summary>
        private readonly Wave16ToSampleProvider _mixerStream;

        /// <summary>
        /// The object parenting this audio source.
        /// </summary>
        private readonly IAudioSourceParent _parent;
        
        /// <summary>
        /// Locks access to the object.
        /// </summary>
        private readonly SmartLock _stateLock;
        
        /// <summary>
        /// We're disposed.
        /// </summary>
        private volatile bool _isDisposed;

        /// <summary>
        /// Resets the buffer of received audio.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ResetBuffer()
        {
            // Dispose sets the provider to null, so after that this is a no-op.
            if (this._bufferedWaveProvider != null)
            {
                this._bufferedWaveProvider.ClearBuffer();
            }
        }

        /// <summary>
        /// Gets a value indicating whether the object has been disposed.
        /// </summary>
        public bool IsDisposed
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return this._isDisposed;
            }
        }
        
        /// <summary>
        /// Gets the object parenting this audio source.
        /// </summary>
        public IAudioSourceParent Parent
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return this._parent;
            }
        }

        /// <summary>
        /// Gets or sets the gain applied on the output.
        /// </summary>
        public float GainDb
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return this._mixerStream.GainDb;
            }
            
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                this._mixerStream.GainDb = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AudioSource" /> class.
        /// </summary>
        /// <param name="parent">The object parenting this audio source.</param>
        /// <param name="sampleProvider">The mixer used for output.</param>
        /// <param name="format">The format of our incoming audio.</param>
        /// <param name="decodeAudio">The method we should use to decode audio.</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public AudioSource(IAudioSourceParent parent, VoiceSampleProvider sampleProvider, WaveFormat format, bool decodeAudio = false)
        {
            // The lock is created first so Dispose can always enter it.
            this._stateLock = new SmartLock();
            this._parent = parent;

            // need to use our own wave buffer so we can clean it out before every write request
            this._bufferedWaveProvider = new BufferedWaveProvider(format)
            {
                DiscardOnBufferOverflow = true
            };

            // decoder
            if (parent != null && parent.IsEncoded)
            {
                // A codec exists only for encoded parents. Without one, GetDecodedSamples returns
                // the input buffer itself.
                this._codec = new OpusCodec(16, 40, 48000, AudioManager.Instance.Bitrate, true, 30);
            }

            // mixing
            this._mixerSampleProvider = sampleProvider;

            // Dispose removes this exact returned object from the mixer, so the reference must be
            // kept.
            this._mixerStream = this._mixerSampleProvider.AddMixerInput(this._bufferedWaveProvider);

            // jitter buffer
            if (parent != null && parent.IsJitterBuffered)
            {
                // jitter buffers our audio packets
                this._jitterBuffer = new JitterBuffer(this, 6, 24, parent.JitterInterval, parent.Description, this.DecodePacket);
                // The handler is attached before Start, so no output the buffer raises can go
                // unhandled.
                this._jitterBuffer.DataAvailable += this.Jitterbuffer_DataAvailable;
                this._jitterBuffer.Start();
            }
        }

        /// <summary>
        /// Decodes an incoming audio packet with port number handling.
        /// </summary>
        /// <param name="buffer">The buffer with the bytes we're decoding.</param>
        /// <param name="start">The offset of the bytes, not including the port numbering.</param>
        /// <param name="length">The length of the incoming bytes.</param>
        /// <param name="isFirstPacket">Whether the packet is an encapsulated first packet.</param>
        /// <param name="isLastPacket">Whether the packet is an encapsulated last packet.</param>
        /// <returns>The decoded buffer of bytes.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public byte[] DecodePacket(byte[] buffer, int start, int length, bool isFirstPacket, bool isLastPacket)
        {
            // decode the frame 
            byte[] bytes = this.GetDecodedSamples(buffer, start, length);

            // couldn't decode, just return 
            if (bytes == null)
            {
                // Null goes back to the jitter buffer as "no audio for this packet".
                return null;
            }

            // if this was our last frame, fade it out a little
            if (isLastPacket)
            {
                Logger.Trace("Trailing off last sample.");
                // A packet flagged both first and last is only trailed off, not faded in. Both
                // helpers change the array in place, and with no codec that array is the caller's
                // buffer.
                AudioUtility.TrailOffSamples(bytes);
            }
            else if (isFirstPacket)
            {
                Logger.Trace("Fading new packet");
                AudioUtility.FadeInSamples(bytes);
            }

            return bytes;
        }
        
        /// <summary>
        /// Handles events raised by the jitterbuffer.
        /// </summary>
        /// <param name="sender">The object raising the event.</param>
        /// <param name="buffer">The bytes in the event.</param>
        /// <param name="count">How many of the bytes to use.</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void Jitterbuffer_DataAvailable(object sender, byte[] buffer, int count)
        {
            // Muted audio is dropped here rather than buffered, so nothing old plays after
            // unmuting.
            if (this._parent.IsMuted)
            {
                return;
            }

            this.AddSamples(buffer, 0, count);
        }

        /// <summary>
        /// Sets a value indicating whether the user is transmitting.  This enables fastpath.
        /// </summary>
        public bool IsTransmitting
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                // Without jitter buffering there is nothing to drive, so the value is ignored.
                if (this._jitterBuffer != null)
                {
                    this._jitterBuffer.IsTransmitting = value;
                }
            }
        }

        /// <summary>
        /// Sets a value indicating whether the audio has been muted.
        /// </summary>
        public bool IsMuted
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        /// <summary>
        /// Adds an incoming packet to the jitter buffer.
        /// </summary>
        /// <param name="transmitNotification">The packet of audio data.</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void AddPacket(TransmitNotification transmitNotification)
        {
            // This is only valid when the parent is jitter buffered; otherwise _jitterBuffer is
            // null.
            this._jitterBuffer.AddPacket(transmitNotification);
        }

        /// <summary>
        /// Adds decoded audio to the buffer.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="offset">The byte offset.</param>
        /// <param name="count">The number of bytes.</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void AddSamples(byte[] buffer, int offset, int count)
        {
            if (this._bufferedWaveProvider == null)
            {
                return;
            }

            // Clearing before each add keeps only the newest frame. A slow reader therefore never
            // builds up delay, and unread audio is dropped.
            this._bufferedWaveProvider.ClearBuffer();
            this._bufferedWaveProvider.AddSamples(buffer, offset, count);
        }
        
        /// <summary>
        /// Decodes audio samples.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="offset">The byte offset.</param>
        /// <param name="count">The number of bytes.</param>
        /// <returns>Decoded bytes.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public byte[] GetDecodedSamples(byte[] buffer, int offset, int count)
        {
            // Is our audio encoded?
            if (this._codec != null)
            {
                // Decoding reads from the given offset of the buffer.
                return this._codec.Decode(@buffer, offset, count);
            }

            // no? wow, awesome.
            return buffer;
        }
        
        /// <summary>
        /// Stops the jitter buffer.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            // Dispose runs under the lock, and the flag makes repeat calls return at once. It
            // waits at most GlobalTimeouts.Standard to enter.
            using (this._stateLock.Enter(GlobalTimeouts.Standard))
            {
                if (this._isDisposed)
                {
                    return;
                }

                // The flag is set before teardown, so IsDisposed already reads true while the
                // parts are being released.
                this._isDisposed = true;
                
                if (this._jitterBuffer != null)
                {
                    this._jitterBuffer.Dispose();
                }

                if (this._mixerStream != null)
                {
                    this._mixerSampleProvider.RemoveMixerInput(this._mixerStream);
                }

                if (this._bufferedWaveProvider != null)
                {
                    this._bufferedWaveProvider.ClearBuffer();
                    // After this, AddSamples and ResetBuffer do nothing, even when the jitter
                    // buffer or a caller reaches them late.
                    this._bufferedWaveProvider = null;
                }
            }
        }
    }
}
