/*
 * Describes an audio device with an identifier, a display title and a device type, each set once
 * through the constructor, for use as a desktop adapter model.
 */
namespace Dratavo.Radium.Desktop.Models.Voice
{
    using System;
    using Dratavo.Radium.Desktop.Framework;

    public class AudioDeviceInfo : IDesktopAdapterModel
    {
        public Guid ID { get; private set; }

        public string Title { get; private set; }

        public AudioDeviceType Type { get; private set; }
        
        public AudioDeviceInfo(Guid id, string title, AudioDeviceType type)
        {
            this.ID = id;
            this.Title = title;
            this.Type = type;
        }
    }
}
