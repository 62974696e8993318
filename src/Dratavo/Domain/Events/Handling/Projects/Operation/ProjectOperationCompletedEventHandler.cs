/*
 * Passes each project operation completed event, as the whole object, to
 * RaiseProjectOperationCompletedEvent on the agent notifications service. No field is read or
 * checked here, and a completed task is returned.
 */
using Dratavo.Domain.Events.Projects.Operation;
using MediatR;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Domain.Events.Handling.Projects.Operation;

public class ProjectOperationCompletedEventHandler : INotificationHandler<ProjectOperationCompletedEvent>
{
    private readonly IAgentNotifications _agentNotification;


    public ProjectOperationCompletedEventHandler(IAgentNotifications agentNotification)
    {
        _agentNotification = agentNotification;
    }

    public Task Handle(ProjectOperationCompletedEvent notification, CancellationToken cancellationToken)
    {
        _agentNotification.RaiseProjectOperationCompletedEvent(notification);

        return Task.CompletedTask;
    }
}
