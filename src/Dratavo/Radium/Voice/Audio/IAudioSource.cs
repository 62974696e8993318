/*
 * An audio source is fed either transmit packets or raw sample bytes, holds a gain in decibels,
 * and takes transmit and mute state. Each source belongs to an IAudioSourceParent. The parent
 * tells it whether input is encoded or jitter-buffered and at what interval, and it offers a
 * method to dispose the source.
 */
namespace Dratavo.Radium.Voice.Audio
{
    using Dratavo.Logging;
    using NorsaRex.Contracts;
    using Dratavo.Radium.Voice.Audio.Opus;
    using System;
    using Dratavo.Radium.Voice.Audio.Presto;
    using DratavoAudioManager.Common;

    public interface IAudioSource : IDisposable
    {
        float GainDb { get; set; }
        bool IsTransmitting { set; }
        bool IsMuted { set; }
        void AddPacket(TransmitNotification transmitNotification);
        void AddSamples(byte[] buffer, int offset, int count);
        void ResetBuffer();
        IAudioSourceParent Parent { get; }
        bool IsDisposed { get; }
    }

    public interface IAudioSourceParent
    {
        void DisposeAudioSource();
        bool IsMuted { get; }
        bool IsEncoded { get; }
        bool IsJitterBuffered { get; }
        string Description { get; }
        uint JitterInterval { get; }
    }

}
