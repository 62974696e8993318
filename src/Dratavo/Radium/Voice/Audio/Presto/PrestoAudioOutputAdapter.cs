/*
 * Wraps a native playback device for voice output. The constructor picks a volume controller (the
 * device manager's for wave-out, a session controller from the COM device otherwise, or a dummy
 * when neither exists) and then registers itself with PrestoNative as the output device.
 * StartPlayback and StopPlayback switch native playback and track DeviceIsActive, so repeated
 * calls return false. Native failures come back through PrestoNative into DeviceError, which
 * raises PlaybackStopped.
 */
using System;
using Dratavo.Common.Base;
using Dratavo.Logging;
using DratavoAudioManager;
using DratavoAudioManager.CoreAudio.Interfaces;
using DratavoAudioManager.Common;
using DratavoAudioManager.Common.Interfaces;
using DratavoAudioManager.Common.Structures;

namespace Dratavo.Radium.Voice.Audio.Presto
{
	public class PrestoAudioOutputAdapter : IAudioOutputAdapter, IDisposable, IAudioDeviceConsumer
	{
		public event EventHandler<SoundStoppedEventArgs> PlaybackStopped;

		private readonly AudioDeviceInfo DeviceInfo;
		private IMMDevice DeviceObj;
		private bool IsDisposed;

		public PrestoAudioOutputAdapter(WaveFormat waveFormat, AudioDeviceManager deviceManager, AudioDeviceInfo deviceInfo, bool useWaveOut)
		{
			DeviceInfo = deviceInfo;

			// With wave-out the device manager supplies a controller for the whole device;
			// otherwise the COM device is fetched by ID and kept in DeviceObj so Dispose can
			// release it.
			if (useWaveOut)
			{
				VolumeController = deviceManager.GetDeviceVolumeController(deviceInfo);
			}
			else
			{
				DeviceObj = IMMDeviceEx.GetDevice(deviceInfo.DeviceID);
				VolumeController = IMMDeviceEx.SessionVolumeController(DeviceObj);
			}

			// The dummy keeps IsMuted and Dispose from dereferencing null when neither path yields
			// a controller.
			if (VolumeController == null)
			{
				Logger.Warn("MME does not have volume control for the selected device [deviceInfo: {0:l}]", deviceInfo);
				VolumeController = new DummyVolumeController();
			}

			// PrestoNative holds this adapter only weakly and routes native playback-stopped
			// callbacks to DeviceError.
			PrestoNative.SetOutputDevice(this, DeviceInfo.DeviceID, 40, useWaveOut);
		}

		public string DeviceID
		{
			get { return DeviceInfo.DeviceID; }
		}

		public bool DeviceIsActive { get; private set; }
		public bool DeviceHasFaulted { get; private set; }

		public bool IsMuted
		{
			get { return VolumeController.IsMuted; }
		}

		public bool PlaybackMuted
		{
			set
			{
				PrestoNative.SetPlaybackIsMuted(value);
			}
		}

		public IAudioSource GetNewAudioSource(IAudioSourceParent parent)
		{
			var newSource = PrestoAudioSource.Create(parent);
			return newSource;
		}

		public IVolumeController VolumeController { get; private set; }

		public bool StartPlayback(string consumerName)
		{
			// Returns false rather than starting twice or after disposal, so callers can tell
			// whether this call changed anything.
			if (IsDisposed || DeviceIsActive)
				return false;

			Logger.Debug("Starting Playback [consumerName: " + (consumerName ?? string.Empty), null);

			PrestoNative.StartPlayback();
			DeviceIsActive = true;

			// Carries the manager-wide playback mute over to the newly started native playback.
			if (VoiceManager.Instance.PlaybackMuted)
				PrestoNative.SetPlaybackIsMuted(true);

			return true;
		}

		public bool StopPlayback(string consumerName)
		{
			if (IsDisposed || !DeviceIsActive)
				return false;

			PrestoNative.StopPlayback();
			DeviceIsActive = false;

			return true;
		}

		internal void DeviceError(string reason)
		{
			// A null or empty reason is a normal stop: the fault flag is left alone and the event
			// carries no exception or timestamp. A non-empty reason sets DeviceHasFaulted for good
			// and is wrapped in an Exception stamped with UTC time.
			bool deviceDidFail = !string.IsNullOrEmpty(reason);

			DeviceIsActive = false;
			DeviceHasFaulted = DeviceHasFaulted || deviceDidFail;

			// Handler exceptions are logged and swallowed because this runs on the native callback
			// path.
			try
			{
				var handler = PlaybackStopped;
				if (handler != null)
					handler(this, new SoundStoppedEventArgs(this.DeviceID, deviceDidFail ? new Exception(reason) : null, deviceDidFail ? (DateTime?)DateTime.UtcNow : null));
			}
			catch (Exception ex)
			{
				Logger.Error(ex);
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected void Dispose(bool isDisposing)
		{
			// Set first so StartPlayback and StopPlayback refuse any later use.
			IsDisposed = true;

			if (VolumeController != null)
			{
				VolumeController.Dispose();
				VolumeController = null;
			}

			if (DeviceObj != null)
			{
				// Native playback is stopped here only when a COM device exists, which is the
				// non-wave-out path.
				if (DeviceIsActive)
				{
					PrestoNative.StopPlayback();
					DeviceIsActive = false;
				}
				System.Runtime.InteropServices.Marshal.ReleaseComObject(DeviceObj);
				DeviceObj = null;
			}
		}

		// Finalizer
		~PrestoAudioOutputAdapter()
		{
			Dispose(false);
		}
	}
}
