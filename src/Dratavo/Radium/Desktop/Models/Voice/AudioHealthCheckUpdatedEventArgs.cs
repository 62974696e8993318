namespace Dratavo.Radium.Desktop.Models.Voice
{
    using System;
    using Dratavo.Radium.Desktop.Framework;
    using Dratavo.Radium.Voice.Audio;

    /// <summary>
    /// Event data for an audio health check: separate recording and playback statuses, an overall
    /// healthy flag and a message. IsHealthy is stored as passed and is not computed from the two
    /// statuses. Every property stays publicly settable.
    /// </summary>
    public class AudioHealthCheckUpdatedEventArgs : EventArgs, IDesktopAdapterModel
    {
        public RecordingHealthStatus RecordingHealth { get; set; }

        public PlaybackHealthStatus PlaybackHealth { get; set; }

        public bool IsHealthy { get; set; }

        public string Message { get; set; }

        public AudioHealthCheckUpdatedEventArgs(bool isHealthy, string message, RecordingHealthStatus recordingHealth, PlaybackHealthStatus playbackHealth)
        {
            this.RecordingHealth = recordingHealth;
            this.PlaybackHealth = playbackHealth;
            this.IsHealthy = isHealthy;
            this.Message = message;
        }
    }
}
