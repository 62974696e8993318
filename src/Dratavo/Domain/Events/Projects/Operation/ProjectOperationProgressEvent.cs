/*
 * Immutable MediatR notification holding one progress report of a project operation: its context,
 * status and message text, integer progress, optional error details and cancel flag, and
 * downloaded and total byte counts.
 */
namespace Dratavo.Domain.Events.Projects.Operation
{
    using System;
    using MediatR;
    using Dratavo.Domain.Projects.Operation;

    /// <summary>
    /// Represents a <see cref="ProjectOperation"/> progress event.
    /// <para>The existence of this event does not decouple progress reporting to a <see cref="ProjectOperation"/>.</para>
    /// </summary>
    public class ProjectOperationProgressEvent : IEvent, INotification {
        public ProjectOperationContext OperationContext { get; }
        public ProjectOperationType OperationType { get; }
        /// <summary>
        /// Status is free text here, while ProjectOperationCompletedEvent holds an
        /// OperationCompletionReason enum.
        /// </summary>
        public string Status { get; }
        public string Message { get; }
        public int Progress { get; }
        public string Error { get; }
        public string ErrorReason { get; }
        /// <summary>
        /// Null means no cancel state was given; this differs from ProjectOperationCompletedEvent,
        /// which always sets it.
        /// </summary>
        public bool? Canceled { get; }
        public long DownloadedBytes { get; }
        public long TotalBytes { get; }
        /// <summary>
        /// Only context, status, message and progress are required; error fields and Canceled
        /// default to null, and both byte counts default to 0, so a report without download data
        /// shows 0 of 0 bytes.
        /// </summary>
        public ProjectOperationProgressEvent(ProjectOperationContext operationContext, string status, string message, int progress,
            string error = null, string errorReason = null, bool? canceled = null, long downloadedBytes = 0, long totalBytes = 0) {
            OperationContext = operationContext;
            Status = status;
            Message = message;
            Progress = progress;
            Error = error;
            ErrorReason = errorReason;
            Canceled = canceled;
            DownloadedBytes = downloadedBytes;
            TotalBytes = totalBytes;
        }
    }
}
