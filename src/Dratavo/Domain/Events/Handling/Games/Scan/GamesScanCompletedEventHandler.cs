/*
 * Relays a finished games scan to the agent notifications service, passing whether the scan was
 * comprehensive and whether it was canceled.
 */
using MediatR;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Domain.Events.Games.Scan;

namespace Dratavo.Domain.Events.Handling.Games.Scan;

public class GamesScanCompletedEventHandler : INotificationHandler<GamesScanCompletedEvent>
{
    private readonly IAgentNotifications _agentNotifications;
    public GamesScanCompletedEventHandler(IAgentNotifications agentNotifications)
    {
        _agentNotifications = agentNotifications;
    }
    public Task Handle(GamesScanCompletedEvent notification, CancellationToken cancellationToken)
    {
        _agentNotifications.RaiseGamesScanCompleted(notification.IsComprehensive, notification.Canceled);

        // Nothing here awaits, so an already completed task is returned.
        return Task.CompletedTask;
    }
}
