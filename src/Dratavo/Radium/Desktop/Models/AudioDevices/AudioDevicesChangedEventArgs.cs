/*
 * Event data for a change in the audio device set: the full device lists, the current input and
 * output devices, and a reason value. Each property serializes under a camel-case key through
 * JsonProperty and is fixed at construction through a private setter.
 */
using System;
using System.Runtime.CompilerServices;
using Dratavo.Radium.Desktop.Framework;
using Newtonsoft.Json;

namespace Dratavo.Radium.Desktop.Models.AudioDevices
{
    public class AudioDevicesChangedEventArgs : EventArgs, IDesktopAdapterModel
    {
        private AudioDevices _currentDevices;

        /// <summary>
        /// Held separately from CurrentDevices, and nothing here checks that this device appears in
        /// CurrentDevices.InputDevices.
        /// </summary>
        private AudioDevice _currentInputDevice;

        /// <summary>
        /// Likewise not checked against CurrentDevices.OutputDevices. Either current device may be
        /// null, and it then serializes as null.
        /// </summary>
        private AudioDevice _currentOutputDevice;

        private AudioDevicesChangedReason _reason;

        [JsonProperty("currentDevices")]
        public AudioDevices CurrentDevices
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _currentDevices;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                _currentDevices = value;
            }
        }

        [JsonProperty("currentInputDevice")]
        public AudioDevice CurrentInputDevice
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _currentInputDevice;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                _currentInputDevice = value;
            }
        }

        [JsonProperty("currentOutputDevice")]
        public AudioDevice CurrentOutputDevice
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _currentOutputDevice;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                _currentOutputDevice = value;
            }
        }

        /// <summary>
        /// Written under the key reason. Newtonsoft writes an enum as its numeric value unless the
        /// serializer is configured with a string enum converter.
        /// </summary>
        [JsonProperty("reason")]
        public AudioDevicesChangedReason Reason
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _reason;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                _reason = value;
            }
        }

        /// <summary>
        /// Assigns the four values in parameter order without validation, so a caller can pass
        /// device lists and current devices that disagree.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
public AudioDevicesChangedEventArgs(AudioDevices currentDevices, AudioDevice currentInputDevice, AudioDevice currentOutputDevice, AudioDevicesChangedReason reason)
        {
            CurrentDevices = currentDevices;
            CurrentInputDevice = currentInputDevice;
            CurrentOutputDevice = currentOutputDevice;
            Reason = reason;
        }
    }
}
