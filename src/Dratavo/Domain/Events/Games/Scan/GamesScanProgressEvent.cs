/*
 * Immutable MediatR notification holding one snapshot of a scan's position: the volume label,
 * index and total count, a progress number, and the root and current folders.
 */
namespace Dratavo.Domain.Events.Games.Scan
{
    using System;
    using MediatR;

    /// <summary>
    /// Represents a scan progress event.
    /// </summary>
    public class GamesScanProgressEvent : IEvent, INotification {
        /// <summary>
        /// Values are stored exactly as given, with no range or null checks, so an index past the
        /// total or a null folder passes through unchanged.
        /// </summary>
        public GamesScanProgressEvent(string currentVolumeLabel, int currentVolumeIndex, int totalVolumeCount,
            int progress, string rootFolder, string currentFolder) {
            CurrentVolumeLabel = currentVolumeLabel;
            CurrentVolumeIndex = currentVolumeIndex;
            TotalVolumeCount = totalVolumeCount;
            Progress = progress;
            RootFolder = rootFolder;
            CurrentFolder = currentFolder;
        }

        public string CurrentVolumeLabel { get; }
        public int CurrentVolumeIndex { get; }
        public int TotalVolumeCount { get; }
        public int Progress { get; }
        public string RootFolder { get; }
        public string CurrentFolder { get; }
    }
}
