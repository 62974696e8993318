/*
 * Relays the start of a games scan to the agent notifications service, passing only whether the
 * scan is comprehensive. The matching completed handler sends the same flag plus a canceled flag.
 */
using MediatR;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Domain.Events.Games.Scan;

namespace Dratavo.Domain.Events.Handling.Games.Scan;

public class GamesScanStartedEventHandler : INotificationHandler<GamesScanStartedEvent>
{
    private readonly IAgentNotifications _agentNotifications;

    public GamesScanStartedEventHandler(IAgentNotifications agentNotifications)
    {
        _agentNotifications = agentNotifications;
    }

    public Task Handle(GamesScanStartedEvent notification, CancellationToken cancellationToken)
    {
        _agentNotifications.RaiseGamesScanStarted(notification.IsComprehensive);

        return Task.CompletedTask;
    }
}
