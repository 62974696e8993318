/*
 * Immutable MediatR notification listing deleted operation ids; the array is stored as passed, not
 * copied.
 */
namespace Dratavo.Domain.Events.Operation
{
    using MediatR;
    public class ProjectOperationsDeletedEvent : IEvent, INotification {
        public ProjectOperationsDeletedEvent(string[] operationIds) {
            OperationIds = operationIds;
        }

        public string[] OperationIds { get; }
    }
}
