/*
 * Describes one audio device by Guid and display name. Newtonsoft.Json serializes them under the
 * lower-case keys guid and name. Both values are fixed at construction through private setters.
 */
using System;
using Dratavo.Radium.Desktop.Framework;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;

namespace Dratavo.Radium.Desktop.Models.AudioDevices
{
    public class AudioDevice : IDesktopAdapterModel
    {
        private Guid _guid;

        private string _name;

        [JsonProperty("guid")]
        public Guid Guid
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _guid;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                _guid = value;
            }
        }

        [JsonProperty("name")]
        public string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _name;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                _name = value;
            }
        }

        /// <summary>
        /// Name is assigned before Guid, but the order has no effect because each setter only
        /// stores its field. An empty Guid or a null name is accepted.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
public AudioDevice(Guid guid, string name)
        {
            Name = name;
            Guid = guid;
        }
    }
}
