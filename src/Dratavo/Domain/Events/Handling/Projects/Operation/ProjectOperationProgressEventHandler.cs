/*
 * Passes each project operation progress event, whole, to RaiseProjectOperationProgressEvent on
 * the agent notifications service. The handler reads no field itself and returns a completed task,
 * since the call is synchronous.
 */
using Dratavo.Domain.Events.Projects.Operation;
using MediatR;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Domain.Events.Handling.Projects.Operation;

public class ProjectOperationProgressEventHandler : INotificationHandler<ProjectOperationProgressEvent>
{
    private readonly IAgentNotifications _agentNotification;

    public ProjectOperationProgressEventHandler(IAgentNotifications agentNotification)
    {
        _agentNotification = agentNotification;
    }
    
    public Task Handle(ProjectOperationProgressEvent notification, CancellationToken cancellationToken)
    {
        _agentNotification.RaiseProjectOperationProgressEvent(notification);

        return Task.CompletedTask;
    }
}
