using FenlaLia.Contract.Agent;
using Dratavo.Domain.Events.Games.Scan;

using MediatR;

using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Plugin.Events.Games.Scan;

/// <summary>
/// Games Scan Completed Event Handler
/// </summary>
public class GamesScanCompletedEventHandler : INotificationHandler<GamesScanCompletedEvent>
{
    private readonly IAgentNotifications _agentNotifications;

    /// <summary>
    /// Creates a new <see cref="GamesScanCompletedEventHandler"/>.
    /// </summary>
    /// <param name="agentNotifications">RaiseGameScanCompleted event from here</param>
    public GamesScanCompletedEventHandler(IAgentNotifications agentNotifications)
    {
        _agentNotifications = agentNotifications;
    }

    /// <summary>
    /// Handle method 
    /// </summary>
    /// <param name="notification">Notification event</param>
    /// <param name="cancellationToken">cancelation token</param>
    public Task Handle(GamesScanCompletedEvent notification, CancellationToken cancellationToken)
    {
        // The client learns whether the scan was comprehensive and whether it was canceled, so a
        // canceled scan still reports completion.
        _agentNotifications.RaiseGamesScanCompleted(notification.IsComprehensive, notification.Canceled);

        return Task.CompletedTask;
    }
}
