using FenlaLia.Contract.Agent;
using Dratavo.Domain.Events.Games.Scan;

using MediatR;

using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Plugin.Events.Games.Scan;

/// <summary>
/// Games Scan Started Event Handler
/// </summary>
public class GamesScanStartedEventHandler : INotificationHandler<GamesScanStartedEvent>
{
    private readonly IAgentNotifications _agentNotifications;

    /// <summary>
    /// Creates a new <see cref="GamesScanStartedEventHandler"/>.
    /// </summary>
    /// <param name="agentNotifications">RaiseGamesScanStarted event from here</param>
    public GamesScanStartedEventHandler(IAgentNotifications agentNotifications)
    {
        _agentNotifications = agentNotifications;
    }

    /// <summary>
    /// Handle method 
    /// </summary>
    /// <param name="notification">Notification event</param>
    /// <param name="cancellationToken">cancelation token</param>
    public Task Handle(GamesScanStartedEvent notification, CancellationToken cancellationToken)
    {
        // Only the comprehensive flag is sent; the client gets no other details of the scan.
        _agentNotifications.RaiseGamesScanStarted(notification.IsComprehensive);

        return Task.CompletedTask;
    }
}
