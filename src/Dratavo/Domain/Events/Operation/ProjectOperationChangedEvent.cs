/*
 * Immutable MediatR notification carrying a changed ProjectOperationItem and, optionally, the id
 * of its parent instance, which defaults to null.
 */
namespace Dratavo.Domain.Events.Operation
{
    using MediatR;
    using Dratavo.Domain.Projects.Operation;

    public class ProjectOperationChangedEvent : IEvent, INotification {
        public ProjectOperationChangedEvent(ProjectOperationItem item, string parentInstanceId = null) {
            Item = item;
            ParentInstanceId = parentInstanceId;
        }

        public ProjectOperationItem Item { get; }
        public string ParentInstanceId { get; }
    }
}
