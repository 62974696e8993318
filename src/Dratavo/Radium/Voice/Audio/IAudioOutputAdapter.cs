/*
 * Contract for a playback adapter. It hands out a new audio source for each parent, starts and
 * stops playback by consumer name, and reports success as a bool. It also exposes volume and mute,
 * and raises PlaybackStopped when output ends.
 */
namespace Dratavo.Radium.Voice.Audio
{
    using NorsaRex.Contracts;
    using DratavoAudioManager.Common;
    using DratavoAudioManager.Common.Interfaces;
    using DratavoAudioManager.CoreAudio;
    using DratavoAudioManager.CoreAudio.Interfaces;
    using DratavoAudioManager.CoreAudio.Wave;
    using System;

    public interface IAudioOutputAdapter : IDisposable, IAudioDeviceConsumer
    {
        bool IsMuted { get; }
        IAudioSource GetNewAudioSource(IAudioSourceParent parent);
        IVolumeController VolumeController { get; }
        bool StartPlayback(string consumerName);
        bool StopPlayback(string consumerName);
        event EventHandler<SoundStoppedEventArgs> PlaybackStopped;
        bool PlaybackMuted { set; }
    }
}
