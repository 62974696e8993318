/*
 * Immutable MediatR notification with an operation id, an integer progress value and an optional
 * cancel flag.
 */
namespace Dratavo.Domain.Events.Operation
{
    using System;
    using MediatR;

    /// <summary>
    /// Represents an operation progress event.
    /// </summary>
    public class OperationProgressEvent : IEvent, INotification {
        public string OperationId { get; }
        public int Progress { get; }
        /// <summary>
        /// Null unless a caller passes it; OperationProgress never sets it, so its events always
        /// carry null here.
        /// </summary>
        public bool? Canceled { get; }

        public OperationProgressEvent(string operationId, int progress, bool? canceled = null) {
            OperationId = operationId;
            Progress = progress;
            Canceled = canceled;
        }
    }
}
