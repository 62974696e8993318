/*
 * Playback health levels, from Error at 0 up to Healthy at 4.
 */
namespace Dratavo.Radium.Voice.Audio
{
    public enum PlaybackHealthStatus
    {
        Error = 0,
        DeviceMissing = 1,
        DeviceMalfunction = 2,
        Indeterminate = 3,
        Healthy = 4
    }
}
