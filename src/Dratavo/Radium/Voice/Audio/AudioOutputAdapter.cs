using System;
using DratavoAudioManager;
using Dratavo.Logging;
using AudioUtils = DratavoAudioManager.Common.AudioUtils;
using Dratavo.Radium.Voice.Audio.DirectSound;
using DratavoAudioManager.Common.Structures;
using DratavoAudioManager.Common;
using DratavoAudioManager.Common.Interfaces;
using DratavoAudioManager.CoreAudio.Render;
using DratavoAudioManager.Common.Audio.Sources;
using DratavoAudioManager.Common.Audio.Providers;
using Dratavo.Radium.Voice.Audio.Providers;
using DratavoAudioManager.CoreAudio.Interfaces;
using Dratavo.Common;
using DratavoAudioManager.Common.Utility;

namespace Dratavo.Radium.Voice.Audio
{
	/// <summary>
	/// Provides facilities for audio output on a specific audio device.
	/// </summary>
	public class AudioOutputAdapter : IAudioOutputAdapter
	{
		/// <summary>
		/// Occurs when playback has stopped.
		/// </summary>
		public event EventHandler<SoundStoppedEventArgs> PlaybackStopped;

		/// <summary>
		/// Gets or sets the device latency used for the echo data.
		/// </summary>
		public int OverrideEchoLatency
		{
			get;
			set;
		}

		/// <summary>
		/// Gets if the device is muted.
		/// </summary>
		public bool IsMuted
		{
			get { return playbackDevice.IsMuted; }
		}

		/// <summary>
		/// Sets if playback is muted.
		/// </summary>
		public bool PlaybackMuted
		{
			set
			{
			}
		}

		private readonly VoiceSampleProvider voicePlaybackDataSource;
		private readonly EchoPlaybackWaveProvider echoPlaybackProvider;
		private readonly IWavePlayer playbackDevice;
		private readonly WaveFormat voiceWaveFormat;
		private readonly AudioDeviceInfo deviceInfo;
		private readonly IVolumeController volumeController;

		/// <summary>
		/// Gets a new audio source which will playback through this audio output.
		/// </summary>
		/// <param name="parent">The source parent.</param>
		/// <returns>The source.</returns>
		public IAudioSource GetNewAudioSource(IAudioSourceParent parent)
		{
			return new AudioSource(parent, voicePlaybackDataSource, voiceWaveFormat, false);
		}

		/// <summary>
		/// Creates an instance of this audio output adapter.
		/// </summary>
		/// <param name="waveFormat"></param>
		/// <param name="audioDeviceManager"></param>
		/// <param name="deviceInfo"></param>
		/// <param name="useLegacyMode"></param>
		public AudioOutputAdapter( WaveFormat waveFormat, AudioDeviceManager audioDeviceManager, AudioDeviceInfo deviceInfo, bool useLegacyMode )
		{
			// The format is kept for every source handed out, so sources and the float provider
			// share one sample rate and channel count.
			this.voiceWaveFormat = waveFormat;
			this.deviceInfo = deviceInfo;

			// Create our intermediary provider
			voicePlaybackDataSource = new VoiceSampleProvider(
				WaveFormat.CreateIeeeFloatWaveFormat(waveFormat.SampleRate, waveFormat.Channels)
			);

			// Chain order matters: float voice samples become 16-bit PCM, then pass through the
			// echo provider so it sees exactly what the device plays.
			var outputWaveProvider = new SampleToWave16Provider(voicePlaybackDataSource);
			echoPlaybackProvider = new EchoPlaybackWaveProvider(outputWaveProvider);
			// Handlers are attached before playback is initialized so the first analysis and skew
			// values reach echo cancellation.
			echoPlaybackProvider.AnalyzeStarted += echoPlaybackDataSource_PlaybackStarted;
			echoPlaybackProvider.SkewCalcuated += echoPlaybackDataSource_SkewChanged;

			// Create the playback device

			if( useLegacyMode )
			{
				Logger.Debug( "AudioManager", "Using DirectSound + WasApi Capture" );
				var device = new DirectSoundOutEx(deviceInfo,
				                                AudioConstants.PlaybackLatency);

				playbackDevice = device;
				// The legacy path has no session volume, so volume is applied in software on the
				// 16-bit conversion stage.
				volumeController = outputWaveProvider.DbVolume; 
			}
			else
			{
                Logger.Debug("AudioManager", "Using WasApi Playback + WasApi Capture");
				var device = new WasapiOutEx(deviceInfo,
				                           AudioConstants.PlaybackLatency);

				playbackDevice = device;
				// The modern path uses the device session volume, so the software stage stays at
				// its own level.
				volumeController = device.SessionVolume;
			}

			try
			{
                Logger.Debug("AudioManager", "Initializing playback provider");
				// Begin playing on the desired device
				playbackDevice.InitializePlayback(echoPlaybackProvider);
			}
			catch
			{
				// Dispose of our device on an error.
				playbackDevice.Dispose();

                // Fields are cleared before rethrowing, though the constructor failing means no
                // caller receives this instance.
                playbackDevice = null;
                volumeController = null;

				throw;
			}

			// Subscribed only after initialization succeeds, so a failed device never raises
			// events into this adapter.
			playbackDevice.PlaybackStopped += playbackDevice_PlaybackStopped;
		}

		private void playbackDevice_PlaybackStopped(object sender, SoundStoppedEventArgs e)
		{
			// Forwards the device's sender, not this adapter, so handlers see the playback device
			// as the source.
			if( PlaybackStopped != null )
				PlaybackStopped( sender, e );
		}

		/// <summary>
		/// Gets the volume controller for this output.
		/// </summary>
		public IVolumeController VolumeController
		{
			get { return volumeController; }
		}

		/// <summary>
		/// Starts playback on the current device.
		/// </summary>
		/// <returns>True if playback successfully started, false otherwise.</returns>
		public bool StartPlayback(string consumerName)
		{
			// Returns false when already playing, so repeated starts from several consumers do not
			// restart the device.
			if (playbackDevice == null || playbackDevice.DeviceIsActive)
				return false;

            Logger.Debug("AudioManager", "Starting playback for " + (consumerName ?? "unknown consumer"));

			// Playback time is reset before Play so the next start measurement is taken from this
			// run, not a previous one.
			echoPlaybackProvider.ResetPlaybackTime();
			playbackDevice.Play();

			return true;
		}

		/// <summary>
		/// Stops any current playback on the audio device.
		/// </summary>
		/// <returns>True if playback stopped, false otherwise.</returns>
		public bool StopPlayback(string consumerName)
		{
			if (playbackDevice == null || !playbackDevice.DeviceIsActive)
				return false;

			playbackDevice.Stop();
			return true;
		}

		private void echoPlaybackDataSource_SkewChanged(object sender, CEventArgs<int> e)
		{
			EchoCancellationConnector.PlaybackSkew = e.Value;
		}

		private void echoPlaybackDataSource_PlaybackStarted(object sender, CEventArgs<DateTime, DateTime> e)
		{
			var playbackTime = e.Value;
			var directSoundWriterAtStart = e.Value2;

			// Latency is the gap between playback start and the writer time, truncated to whole
			// milliseconds; 40.7 ms becomes 40.
			EchoCancellationConnector.EchoPlaybackLatency = (int)playbackTime.Subtract(directSoundWriterAtStart).TotalMilliseconds;
		}

		/// <summary>
		/// Disposes of the device and its resources.
		/// </summary>
		public void Dispose()
		{
			// Errors on dispose are logged and swallowed so shutdown continues past a faulted
			// device.
			try
			{
                playbackDevice.Dispose();
			}
			catch( Exception exc )
			{
				Logger.Error( exc );
			}
		}

		/// <summary>
		/// Gets the ID of the audio device this output is bound to.
		/// </summary>
		public string DeviceID
		{
			get { return deviceInfo.DeviceID; }
		}

		/// <summary>
		/// Gets if the device is actively outputting audio currently.
		/// </summary>
		public bool DeviceIsActive
		{
			get { return playbackDevice.DeviceIsActive; }
		}

		/// <summary>
		/// Gets if the device has faulted for any reason.
		/// </summary>
		public bool DeviceHasFaulted
		{
			get { return playbackDevice.DeviceHasFaulted; }
		}
	}
}
