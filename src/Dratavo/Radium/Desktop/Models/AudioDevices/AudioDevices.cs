/*
 * Groups the available audio input and output devices into two arrays that serialize as
 * inputDevices and outputDevices. Both arrays are set once at construction and returned as-is by
 * the getters.
 */
using System.Runtime.CompilerServices;
using Dratavo.Radium.Desktop.Framework;
using Newtonsoft.Json;

namespace Dratavo.Radium.Desktop.Models.AudioDevices
{
    public class AudioDevices : IDesktopAdapterModel
    {
        private AudioDevice[] _inputDevices;

        private AudioDevice[] _outputDevices;

        [JsonProperty("inputDevices")]
        public AudioDevice[] InputDevices
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _inputDevices;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                _inputDevices = value;
            }
        }

        [JsonProperty("outputDevices")]
        public AudioDevice[] OutputDevices
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _outputDevices;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                _outputDevices = value;
            }
        }

        /// <summary>
        /// The arrays are stored by reference, not copied, so a caller that later replaces an
        /// element of either array changes what this object reports. Null arrays are kept and
        /// serialize as null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
public AudioDevices(AudioDevice[] inputDevices, AudioDevice[] outputDevices)
        {
            InputDevices = inputDevices;
            OutputDevices = outputDevices;
        }
    }
}
