namespace Dratavo.Domain.Events.Projects.Operation
{
    using MediatR;
    using Dratavo.Domain.Projects.Operation;

    /// <summary>
    /// Represents a <see cref="ProjectOperation"/> completed event.
    /// <para>The existince of this event does not decouple completion status from a <see cref="ProjectOperation"/>.</para>
    /// </summary>
    public class ProjectOperationCompletedEvent : IEvent, INotification {
        public ProjectOperationContext OperationContext { get; }
        public bool Success { get; }
        public OperationCompletionReason Status { get; }
        public OperationErrorReason? Error { get; }
        public string ErrorReason { get; }
        public bool? Canceled { get; }
        /// <summary>
        /// Success and Canceled both come only from status. Any status other than Success sets
        /// Canceled to true, so a failure with an error also reads as canceled. Canceled is never
        /// null here.
        /// </summary>
        public ProjectOperationCompletedEvent(ProjectOperationContext operationContext, OperationCompletionReason status, OperationErrorReason? error = null, string errorReason = null) {
            OperationContext = operationContext;
            Status = status;
            Error = error;
            ErrorReason = errorReason;
            // Error and ErrorReason are carried as given and do not affect Success.
            Success = status == OperationCompletionReason.Successful;
            Canceled = status != OperationCompletionReason.Successful;
        }
    }
}
