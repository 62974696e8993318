/*
 * Recording health levels, with Error at 0 and Healthy at 6, the highest value.
 */
namespace Dratavo.Radium.Voice.Audio
{
    public enum RecordingHealthStatus
    {
        Error = 0,
        DeviceMissing = 1,
        NotRecording = 2,
        NoAudio = 3,
        LowAudio = 4,
        SubOptimalAudio = 5,
        Healthy = 6
    }
}
