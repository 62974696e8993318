/*
 * Connects the AudioManager singleton to desktop subscribers. Device selections arrive as GUIDs
 * and are matched against the enumerated playback or recording devices, and device changes are
 * reported through the AudioDevicesChanged event. Each report takes a snapshot of both device
 * lists and of the current input and output devices, copied into new AudioDevice values.
 * Initialize must run before any report goes out, because RaiseAudioDevicesChanged drops every
 * call until then.
 */
using System;
using System.Linq;
using DratavoAudioManager.Common;
using Dratavo.Logging;
using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Desktop.Models.AudioDevices;
using Dratavo.Radium.Voice.Audio;

namespace Dratavo.Radium.Desktop.Adapters
{
    public class AudioDeviceAdapter : IAudioDeviceAdapter, IDesktopAdapter
    {
        /// <summary>
        /// Only Initialize sets this. While it is false, RaiseAudioDevicesChanged returns without
        /// raising the event or logging.
        /// </summary>
        private bool _isInitialized;

        public event EventHandler<AudioDevicesChangedEventArgs> AudioDevicesChanged;

        public void Initialize()
        {
            // This is set before the first raise below, because otherwise the guard would drop
            // that raise. If AudioManager is not yet initialized, no report is sent here.
            _isInitialized = true;

            if (AudioManager.Instance.IsInitialized)
            {
                RaiseAudioDevicesChanged(AudioDevicesChangedReason.Initialized);
            }
        }

        public void SetOutputDevice(Guid guid)
        {
            // GetAudioDevices gives the default entry Guid.Empty. That GUID matches no device
            // unless one actually has it, so picking the default entry takes the reset branch.
            var device = AudioManager.Instance.PlaybackDevices.FirstOrDefault(d => d.DeviceGuid == guid);
            // null means that no device was found and device will be the windows default device
            if (device != null)
            {
                AudioManager.Instance.TryChangeDevice(device);
            }
            else
            {
                AudioManager.Instance.ResetPlaybackDevice();
            }
        }

        public void SetInputDevice(Guid guid)
        {
            var device = AudioManager.Instance.RecordingDevices.FirstOrDefault(d => d.DeviceGuid == guid);
            // null means that no device was found and device will be the windows default device
            if (device != null)
            {
                AudioManager.Instance.TryChangeDevice(device);
            }
            else
            {
                AudioManager.Instance.ResetRecordingDevice();
            }
        }

        public void ReloadDeviceInformation()
        {
            // Sends a new snapshot of both lists and the current devices, tagged as a change made
            // by the user. Before Initialize it is still dropped.
            RaiseAudioDevicesChanged(AudioDevicesChangedReason.DeviceSelectionChangedByUser);
        }

        /// <summary>
        /// Each list starts with a Guid.Empty entry titled after the system default device, but
        /// only if that default's GUID is among the enumerated devices. One entry per enumerated
        /// device follows, in enumeration order. For example, a default playback device titled
        /// Speakers plus two playback devices gives three entries, the first with Guid.Empty.
        /// </summary>
        private static AudioDevices GetAudioDevices()
        {
            var recordingDevices = AudioManager.Instance.DefaultPlaybackDevice != null
                && AudioManager.Instance.PlaybackDevices.Any(d => d.DeviceGuid == AudioManager.Instance.DefaultPlaybackDevice.DeviceGuid)
                ? new[] { new AudioDevice(Guid.Empty, AudioManager.Instance.DefaultPlaybackDevice.Title) }
                : new AudioDevice[0];
            recordingDevices = recordingDevices.Concat(AudioManager.Instance.PlaybackDevices.Select(device => new AudioDevice(device.DeviceGuid, device.Title))).ToArray();

            var playbackDevices = AudioManager.Instance.DefaultRecordingDevice != null
                && AudioManager.Instance.RecordingDevices.Any(d => d.DeviceGuid == AudioManager.Instance.DefaultRecordingDevice.DeviceGuid)
                ? new[] { new AudioDevice(Guid.Empty, AudioManager.Instance.DefaultRecordingDevice.Title) }
                : new AudioDevice[0];

            playbackDevices = playbackDevices.Concat(AudioManager.Instance.RecordingDevices.Select(device => new AudioDevice(device.DeviceGuid, device.Title))).ToArray();

            return new AudioDevices(playbackDevices, recordingDevices);
        }

        public void RaiseAudioDevicesChanged(AudioDevicesChangedReason reason)
        {
            if (!_isInitialized)
            {
                return;
            }

            // The handler is copied to a local so that a handler removed between the null check
            // and Invoke cannot cause a null reference.
            var deviceChanged = AudioDevicesChanged;
            if (deviceChanged == null)
            {
                Logger.Warn("DeviceManager: no event handlers for audio devices changed");
                return;
            }

            // A null current device is passed on as a null AudioDevice rather than being skipped.
            var currentInputDevice = AudioManager.Instance.CurrentRecordingDevice;
            var currentOutputDevice = AudioManager.Instance.CurrentPlaybackDevice;
            var audioDevices = GetAudioDevices();
            var audioChangedArgs = new AudioDevicesChangedEventArgs(
                audioDevices,
                currentInputDevice != null
                 ? new AudioDevice(currentInputDevice.DeviceGuid, currentInputDevice.Title)
                 : null,
                currentOutputDevice != null
                 ? new AudioDevice(currentOutputDevice.DeviceGuid, currentOutputDevice.Title)
                 : null,
                reason);

            deviceChanged.Invoke(this, audioChangedArgs);

            Logger.Debug("DeviceManager: audio devices changed {0}", audioChangedArgs);
        }

        public void TestPlayback()
        {
            AudioManager.Instance.TestPlayback();
        }
    }
}
