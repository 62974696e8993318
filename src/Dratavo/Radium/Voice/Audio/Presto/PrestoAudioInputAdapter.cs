/*
 * Wraps one capture device for the native audio engine. The constructor takes a volume controller
 * from the device manager on the wave-in path, or from a Core Audio endpoint looked up by device
 * ID. If neither yields one, it substitutes a dummy. It then stores the transmit and
 * input-processing delegates, registers the instance with the native layer and applies the
 * configured gain-control setting. StartRecording and StopRecording call the native layer and use
 * DeviceIsActive to ignore repeated calls. WaveIn_OnRecordingStopped takes a stop notification
 * with an optional error text and raises RecordingStopped.
 */
using System;
using System.Runtime.InteropServices;
using DratavoAudioManager;
using DratavoAudioManager.Common;
using DratavoAudioManager.Common.Interfaces;
using DratavoAudioManager.Common.Structures;
using DratavoAudioManager.CoreAudio.Interfaces;
using DratavoAudioManager.WaveInterfaces;

namespace Dratavo.Radium.Voice.Audio.Presto {
	public class PrestoAudioInputAdapter : IAudioInputAdapter, IAudioDeviceConsumer {
		readonly AudioDeviceInfo deviceInfo;
		/// <summary>
		/// Set only when useWaveIn is false, so Dispose releases a COM object only on that path.
		/// </summary>
		IMMDevice inputDevice;

		internal readonly ProcessInputDelegate ProcessInputFunc;
		internal readonly TransmitDelegate TransmitFunc;
		
		public PrestoAudioInputAdapter(WaveFormat waveFormat, AudioDeviceInfo deviceInfo, AudioDeviceManager deviceManager,
		                               TransmitDelegate transmit, ProcessInputDelegate processInput, bool useWaveIn) {
			this.deviceInfo = deviceInfo;

			if(useWaveIn) {
				this.VolumeController = deviceManager.GetDeviceVolumeController(deviceInfo);
			} else {
				this.inputDevice = IMMDeviceEx.GetDevice(deviceInfo.DeviceID);
				this.VolumeController = IMMDeviceEx.DeviceVolumeController(this.inputDevice);
			}

			// The dummy fallback gives IsMuted a controller to read even when the device offers
			// none.
			if(this.VolumeController == null) {
				Dratavo.Logging.Logger.Warn("Unable to get volume controller for '{0}'", deviceInfo);
				this.VolumeController = new DummyVolumeController();
			}
				
			// Both delegates are assigned before this instance is passed to CreateReadyAdapter, so
			// they are already set when it is registered.
			this.ProcessInputFunc = processInput;
			this.TransmitFunc = transmit;

			PrestoNative.CreateReadyAdapter(this, this.deviceInfo.DeviceID, 40, useWaveIn);
			this.ToggleGainControl(Dratavo.Radium.Desktop.Laguna.Config<bool>(c => c.Settings.Voice.InputDevice.AutomaticGainControl, Dratavo.Radium.Settings.BaseSettings<VoiceSettings>.Instance.GainControlEnabled, false));
		}

		public string DeviceID { get { return this.deviceInfo.DeviceID; } }
		public bool DeviceIsActive { get; private set; }
		public bool DeviceHasFaulted { get; private set; }

		public bool IsMuted { get { return this.VolumeController.IsMuted; } }

		public IVolumeController VolumeController { get; private set; }

		public void StartRecording() {
			try {
				// If the native call throws, the exception is only logged, and DeviceIsActive
				// stays false so a later call can retry.
				if(this.isDisposed || this.DeviceIsActive){
					return;
				}

				PrestoNative.StartRecording();
				this.DeviceIsActive = true;
			} catch(Exception exc) {
				Dratavo.Logging.Logger.Error(exc);
			}
		}

		public void StopRecording() {
			try {
				// A stop without an earlier successful start is a no-op.
				if(this.isDisposed || !this.DeviceIsActive) {
					return;
				}

				PrestoNative.StopRecording();
				this.DeviceIsActive = false;
			} catch(Exception exc) {
				Dratavo.Logging.Logger.Error(exc);
			}
		}

		public event EventHandler<SoundStoppedEventArgs> RecordingStopped;
		internal void WaveIn_OnRecordingStopped(string exceptionString) {
			// Any non-empty text counts as a failure; null or "" is a normal stop.
			bool failure = !string.IsNullOrEmpty(exceptionString);
			this.DeviceIsActive = false;
			// The fault flag latches: a later clean stop does not clear it.
			this.DeviceHasFaulted = this.DeviceHasFaulted || failure;
			try {
				EventHandler<SoundStoppedEventArgs> handler = RecordingStopped;
				if(handler != null) {
					// A failure carries both an exception and a UTC timestamp; a clean stop passes
					// null for both.
					Exception exc = (failure) ? new Exception(exceptionString) : null;
					
					DateTime? deviceChangeTimestamp = (failure) ? new DateTime?(DateTime.UtcNow) : null;
					RecordingStopped(this, new SoundStoppedEventArgs(this.DeviceID, exc, deviceChangeTimestamp));
				}
			} catch(Exception exc) {
				Dratavo.Logging.Logger.Error(exc);
			}
		}

		public bool HasReceivedMicInput { get; set; }

		public bool HasReceivedActivationMicInput { get; set; }

		public bool HasReceivedLoudMicInput { get; set; }

		public void ToggleGainControl(bool enabled) {
			try {
				// Both branches pass 0 as the first argument; only the second differs, 70 when
				// enabled and 0 when disabled.
				if(enabled) {
					PrestoNative.SetGainControl(0, 70);
				} else {
					PrestoNative.SetGainControl(0, 0);
				}
					
			} catch(Exception exc) {
				Dratavo.Logging.Logger.Error(exc);
			}
		}

		#region IDisposable Implementation
		bool isDisposed;
		public void Dispose() {
			this.Dispose(isDisposing: true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// isDisposed is set last, so the StopRecording call below is not skipped by its own
		/// disposed check. Recording is stopped before the COM device reference is released.
		/// </summary>
		protected void Dispose(bool isDisposing) {
			if(this.VolumeController != null) {
				this.VolumeController.Dispose();
				this.VolumeController = null;
			}

			if(this.inputDevice != null) {
				this.StopRecording();
				Marshal.ReleaseComObject(this.inputDevice);
				this.inputDevice = null;
			}
			this.isDisposed = true;
		}

		~PrestoAudioInputAdapter() {
			this.Dispose(isDisposing: false);
		}
		#endregion
	}
}
