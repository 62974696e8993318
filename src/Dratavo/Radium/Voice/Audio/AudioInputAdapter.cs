using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using DratavoAudioManager;
using DratavoAudioManager.Common;
using DratavoAudioManager.Common.Interfaces;
using DratavoAudioManager.Common.Structures;
using DratavoAudioManager.DratavoAudio;
using DratavoAudioManager.CoreAudio.Capture;
using DratavoAudioManager.CoreAudio.Interfaces;
using Dratavo.Common.Base;
using Dratavo.Logging;
using Dratavo.Radium.Voice.Audio.Codecs;
using Dratavo.Radium.Voice.Audio.Codecs.Opus;
using Dratavo.Radium.Voice.Audio.Wave;
using Dratavo.Radium.Voice.Audio.WebRtc;

namespace Dratavo.Radium.Voice.Audio
{
    /// <summary>
    /// Encapsulates the audio capture device and provides additional settings.
    /// </summary>
    public class AudioInputAdapter : IAudioInputAdapter, IDisposable, IAudioDeviceConsumer
    {
        #region Private Fields

        private EventHandler<SoundStoppedEventArgs> _recordingStopped = null;

        private IWaveIn _wasapi = null;

        private readonly AudioDeviceInfo _device = null;

        private readonly IVolumeController _volumeController = null;

        private readonly IVoiceCodec _codec = null;

        private bool _hasReceivedMicInput;

        private bool _hasReceivedActivationMicInput;

        private bool _hasReceivedLoudMicInput;

        private readonly TransmitDelegate _transmit;

        private readonly ProcessInputDelegate _processInput;

        /// <summary>
        /// Holds one chunk of 40 milliseconds of audio. Both capture paths are created with 40, so
        /// a normal chunk fits; ProcessInput drops anything larger.
        /// </summary>
        private readonly byte[] _readBuffer = new byte[40 * AudioConstants.BytesPerMillisecond];

        #endregion

        #region Events

        /// <summary>
        /// Occurs when the capture device used by this instance has stopped recording.
        /// </summary>
        public event EventHandler<SoundStoppedEventArgs> RecordingStopped
        {
            add
            {
                EventHandler<SoundStoppedEventArgs> eventHandler;
                EventHandler<SoundStoppedEventArgs> eventHandler1 = this._recordingStopped;
                // Lock-free add: if another thread changed the field between the read and the
                // exchange, CompareExchange returns the newer value and the combine is retried on
                // it.
                do
                {
                    eventHandler = eventHandler1;
                    EventHandler<SoundStoppedEventArgs> soundStoppedEventArg = (EventHandler<SoundStoppedEventArgs>)Delegate.Combine(eventHandler, value);
                    eventHandler1 = Interlocked.CompareExchange<EventHandler<SoundStoppedEventArgs>>(ref this._recordingStopped, soundStoppedEventArg, eventHandler);
                }
                while ((object)eventHandler1 != (object)eventHandler);
            }
            remove
            {
                EventHandler<SoundStoppedEventArgs> eventHandler;
                EventHandler<SoundStoppedEventArgs> eventHandler1 = this._recordingStopped;
                // Same retry loop as add, so concurrent add and remove never lose a handler.
                do
                {
                    eventHandler = eventHandler1;
                    EventHandler<SoundStoppedEventArgs> soundStoppedEventArg = (EventHandler<SoundStoppedEventArgs>)Delegate.Remove(eventHandler, value);
                    eventHandler1 = Interlocked.CompareExchange<EventHandler<SoundStoppedEventArgs>>(ref this._recordingStopped, soundStoppedEventArg, eventHandler);
                }
                while ((object)eventHandler1 != (object)eventHandler);
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets whether or not we've received any mic input at all
        /// </summary>
        public bool HasReceivedMicInput
        {
            // This class never sets these flags; they are set and cleared by other code.
            get { return _hasReceivedMicInput; }
            set { _hasReceivedMicInput = value; }
        }

        /// <summary>
        /// Gets whether or not we've received any activation mic input
        /// </summary>
        public bool HasReceivedActivationMicInput
        {
            get { return _hasReceivedActivationMicInput; }
            set { _hasReceivedActivationMicInput = value; }
        }

        /// <summary>
        /// Gets whether or not we've received a good quality mic input
        /// </summary>
        public bool HasReceivedLoudMicInput
        {
            get { return _hasReceivedLoudMicInput; }
            set { _hasReceivedLoudMicInput = value; }
        }

        /// <summary>
        /// Gets the capture device's volume controller.
        /// </summary>
        public IVolumeController VolumeController
        {
            get { return _volumeController; }
        }

        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="AudioInputAdapter"/> class.
        /// </summary>
        /// <param name="waveFormat">The wave format.</param>
        /// <param name="deviceInfo">The device info.</param>
        /// <param name="deviceManager">The device manager.</param>
        /// <param name="useLegacy">if set to <c>true</c> [use legacy].</param>
        public AudioInputAdapter(WaveFormat waveFormat, AudioDeviceInfo deviceInfo, AudioDeviceManager deviceManager, bool useLegacy, IVoiceCodec codec, TransmitDelegate transmit, ProcessInputDelegate processInput)
        {
            _codec = codec;
            _device = deviceInfo;
            _transmit = transmit;
            _processInput = processInput;

            if (useLegacy)
            {
                // The legacy path takes its volume controller from the device manager, while the
                // WASAPI path uses the capture object's own device volume.
                _wasapi = new WaveInEx(deviceInfo, waveFormat, 40, 4);
                _volumeController = deviceManager.GetDeviceVolumeController(deviceInfo);
            }
            else
            {
                var wasapiIn = new WasapiInEx(deviceInfo, 40, waveFormat);
                _wasapi = wasapiIn;
                _volumeController = wasapiIn.DeviceVolume;
            }

            // Handlers are attached only after _wasapi is assigned on either path, before any
            // recording can start.
            _wasapi.CaptureStarted += WavCaptureStarted;

            _wasapi.SkewCalcuated += OnSkewCalulated;

            _wasapi.DataAvailable += WaveInDataAvailable;
            _wasapi.RecordingStopped += WaveInRecordingStopped;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Occurs when Echo Cancellation has calulated skewing.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="DratavoAudioManager.Common.SkewCalcuatedEventArgs" /> instance containing the event data.</param>
        private void OnSkewCalulated(object sender, SkewCalcuatedEventArgs args)
        {
            // The skew measured by capture is passed on for echo cancellation to use.
            EchoCancellationConnector.CaptureSkew = args.SkewMilliseconds;
        }
        /// <summary>
        /// Scrub data passed into the function by AEC and Denoise, then send it on to transmit.
        /// </summary>
        /// <param name="buffer">The data buffer.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="count">The number of bytes available.</param>
        private void ProcessInput(byte[] buffer, int offset, int count)
        {
            try
            {
                // Copy the data we are processing into the read buffer
                if (count > this._readBuffer.Length)
                {
                    return;
                }

                // The chunk is copied to index 0 of the read buffer, while offset is passed on
                // unchanged. This matches only because the one caller, WaveInDataAvailable, passes
                // 0.
                System.Buffer.BlockCopy(buffer, offset, this._readBuffer, 0, count);
                // Echo latency is refreshed once per chunk, before any block of it is processed.
                EchoCancellationConnector.UpdateEchoLatency();

                //Apply echo cancellation and denoise from the WebRTCAudioProcessing lib
                for (int i = 0; i < count / 320; i++)
                {
                    int offs = i * 320;
                    byte[] data = new byte[320];
                    System.Buffer.BlockCopy(this._readBuffer, offs, data, 0, 320);

                    // ProcessStream works on its own 320-byte array, so the result is copied back
                    // over the same block of the read buffer.
                    WebRtcProvider.ProcessStream(data);
                    System.Buffer.BlockCopy(data, 0, this._readBuffer, offs, 320);
                }

                // The cleaned data always reaches local processing. It is encoded and sent only
                // while the voice manager is transmitting.
                this._processInput(this._readBuffer, offset, count);

                if (VoiceManager.Instance.IsTransmitting)
                {
                    byte[] buffer2 = this.EncodeData(this._readBuffer, offset, count);
                    this._transmit(buffer2);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so a failing chunk is lost but never
                // propagates back to the capture object's DataAvailable raiser.
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Encode raw pcm data using the voice codec (if used) and return the bytes.
        /// </summary>
        /// <returns> The encoded data. </returns>
        private byte[] EncodeData(byte[] buffer, int offset, int length)
        {
            byte[] encodedData = null;

            if (this._codec != null)
            {
                // The loop runs exactly once with one frame of the whole length, so encodedData is
                // the codec's output for the entire chunk.
                int frameLength = length/1;
                for (int i = 0; i < 1; i++)
                {
                    var frame = new byte[frameLength];
                    var offs = offset + (i*frameLength);
                    Array.Copy(buffer, offs, frame, 0, frameLength);
                    encodedData = this._codec.Encode(frame, 0, frameLength);
                }
            }
            else
            {
                // With no codec, the raw PCM bytes are copied out, because the read buffer is
                // overwritten by the next chunk.
                encodedData = new byte[length];
                Buffer.BlockCopy(buffer, 0, encodedData, 0, length);
            }
            return encodedData;
        }

        /// <summary>
        /// Toggles the Gain Control provided by the native webRTC lib
        /// </summary>
        /// <param name="enabled">if set to <c>true</c> [enabled].</param>
        public void ToggleGainControl(bool enabled)
        {
            WebRtcProvider.ToggleGainControl(enabled);
        }

        /// <summary>
        /// Occurs when the radium capture has started the ndelay timer.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DratavoAudioManager.Common.CaptureStartedEventArgs" /> instance containing the event data.</param>
        private void WavCaptureStarted(object sender, CaptureStartedEventArgs e)
        {
            EchoCancellationConnector.CaptureStarted(e.Timer);
        }

        /// <summary>
        /// When radium has stopped recording, forward the event.
        /// </summary>
        /// <param name="sender"> The sender. </param>
        /// <param name="e"> The <see cref="DratavoAudioManager.Common.SoundStoppedEventArgs"/> instance containing the event data. </param>
        private void WaveInRecordingStopped(object sender, SoundStoppedEventArgs e)
        {
            // The handler is read once into a local, so a remove on another thread between the
            // null check and the call cannot cause a null reference.
            var recordingStopped = this._recordingStopped;
            if (recordingStopped != null)
            {
                recordingStopped(sender, e);
            }
        }

        /// <summary>
        /// When wave in data is available, scrub it for echo and noise.
        /// </summary>
        /// <param name="sender"> The sender. </param>
        /// <param name="e"> The <see cref="DratavoAudioManager.Common.WaveInEventArgs"/> instance containing the event data. </param>
        private void WaveInDataAvailable(object sender, WaveInEventArgs e)
        {
            this.ProcessInput(e.Buffer, 0, e.BytesRecorded);
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// Stops the recording.
        /// </summary>
        public void StopRecording()
        {
            this._wasapi.StopRecording();
        }

        /// <summary>
        /// Starts the recording.
        /// </summary>
        public void StartRecording()
        {
            this._wasapi.StartRecording();
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases all resources used by this instance.
        /// </summary>
        public void Dispose()
        {
            // _wasapi is set to null, so a second Dispose does nothing. After Dispose,
            // StartRecording, StopRecording, DeviceIsActive and DeviceHasFaulted dereference null.
            if (this._wasapi != null)
            {
                Logger.Info(Strings.GML4frFHC22REgKzD8QP);

                this._wasapi.Dispose();
                this._wasapi.RecordingStopped -= this.WaveInRecordingStopped;
                this._wasapi = null;
            }
        }

        #endregion

        #region IAudioDeviceConsumer
        public string DeviceID
        {
            get
            {
                return this._device.DeviceID;
            }
        }

        public bool DeviceIsActive
        {
            get
            {
                return this._wasapi.DeviceIsActive;
            }
        }

        public bool DeviceHasFaulted
        {
            get
            {
                return this._wasapi.DeviceHasFaulted;
            }
        }
        #endregion
    }
}
