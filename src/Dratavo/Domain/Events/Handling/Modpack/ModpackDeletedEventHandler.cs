/*
 * Relays a completed modpack deletion to the agent notifications service with the modpack id, its
 * project id, the operation id, the reason and any error message.
 */
using Dratavo.Domain.Events.Modpacks;
using MediatR;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Domain.Events.Handling.Modpack;

public class ModpackDeletedEventHandler : INotificationHandler<DeleteModpackCompletedEvent>
{
    private readonly IAgentNotifications _agentNotifications;

    public ModpackDeletedEventHandler(IAgentNotifications agentNotifications)
    {
        _agentNotifications = agentNotifications;
    }

    public Task Handle(DeleteModpackCompletedEvent notification, CancellationToken cancellationToken)
    {
        // No field is checked here; Reason and ErrorMessage pass through as received.
        _agentNotifications.RaiseModpackDeleted(
            notification.ModpackId, 
            notification.ModpackProjectId, 
            notification.OperationId, 
            notification.Reason, 
            notification.ErrorMessage);

        return Task.CompletedTask;
    }
}
