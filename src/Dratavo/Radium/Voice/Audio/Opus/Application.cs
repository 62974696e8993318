/*
 * Opus encoder application modes, using the numeric values the Opus library defines.
 */
namespace Dratavo.Radium.Voice.Audio.Opus
{
    public enum Application
    {
        Voip = 2048,
        Audio = 2049,
        Restricted_LowLatency = 2051
    }
}
