using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.ServiceModels;

namespace Dratavo.Radium.Desktop.Models.Voice
{
    // ==================================================

    public enum AudioDeviceType
    {
        Unknown,
        Speakers,
        Microphone
    }

	// ==================================================
}
