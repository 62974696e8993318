/*
 * Contract for a microphone capture adapter. Callers start and stop recording, toggle gain control
 * and reach a volume controller. Three settable flags track which levels of input have been heard,
 * and RecordingStopped reports when capture ends. The adapter is disposable and is also an audio
 * device consumer.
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
    using Wave;

    public interface IAudioInputAdapter : IDisposable, IAudioDeviceConsumer
    {
        bool HasReceivedMicInput { get; set; }
        bool HasReceivedActivationMicInput { get; set; }
        bool HasReceivedLoudMicInput { get; set; }
        IVolumeController VolumeController { get; }
        void ToggleGainControl(bool enabled);
        void StopRecording();
        void StartRecording();
        event EventHandler<SoundStoppedEventArgs> RecordingStopped;
    }
}
