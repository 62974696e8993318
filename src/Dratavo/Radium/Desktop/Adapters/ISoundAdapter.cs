/*
 * Declares a desktop adapter that plays a sound for a SoundCategory, with an optional custom
 * source that defaults to null when omitted.
 */
using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Desktop.Models.Sound;


namespace Dratavo.Radium.Desktop.Adapters
{
    public interface ISoundAdapter : IDesktopAdapter
    {
        void PlaySound(SoundCategory category, string customSrc = null);
    }
}
