/*
 * Lists the kinds of audio device; Unknown is the zero default value.
 */
using Dratavo.Radium.Desktop.Framework;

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
