/*
 * Passes each operation progress event, as the whole object, to RaiseOperationProgressEvent on the
 * agent notifications service, so listeners get every field the event carries. Nothing is awaited
 * here.
 */
using Dratavo.Domain.Events.Operation;
using MediatR;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Domain.Events.Handling.Operation;

public class OperationProgressEventHandler : INotificationHandler<OperationProgressEvent>
{
    private readonly IAgentNotifications _agentNotification;

    public OperationProgressEventHandler(IAgentNotifications agentNotification)
    {
        _agentNotification = agentNotification;
    }
    
    public Task Handle(OperationProgressEvent notification, CancellationToken cancellationToken)
    {
        _agentNotification.RaiseOperationProgressEvent(notification);

        return Task.CompletedTask;
    }
}
