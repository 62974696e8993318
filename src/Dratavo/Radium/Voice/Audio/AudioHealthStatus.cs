/*
 * Health outcomes covering both playback and recording problems. Values are implicit from 0 in
 * declared order, so reordering the members changes their numbers.
 */
namespace Dratavo.Radium.Voice.Audio
{
    using NorsaRex.Contracts;
    using DratavoAudioManager.Common;
    using DratavoAudioManager.Common.Interfaces;
    using DratavoAudioManager.CoreAudio;
    using DratavoAudioManager.CoreAudio.Wave;

    public enum AudioHealthStatus
    {
        Normal,
        PlaybackFailed,
        DeviceMissing,
        NoAudio,
        LowAudio,
        SubOptimalAudio,
        PlaybackError,
        RecordingNotStarted,
        RecordingError,
        UnknownError
    }
}
