using Dratavo.Domain.Events;
using Dratavo.Domain.Events.GamePrerequisites;
using Dratavo.Domain.Games;

using MediatR;

using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Plugin.Events.GamePrerequisites;

/// <summary>
/// Game Prerequisites Install Completed Event Handler
/// </summary>
public class GamePrerequisitesInstallCompletedEventHandler : INotificationHandler<GamePrerequisitesInstallCompletedEvent>
{
    private readonly IAgentNotifications _agentNotifications;

    /// <summary>
    /// Creates a new <see cref="GamePrerequisitesInstallCompletedEventHandler"/>.
    /// </summary>
    /// <param name="agentNotifications">RaiseGamePrerequisitesInstallCompleted event from here</param>
    public GamePrerequisitesInstallCompletedEventHandler(IAgentNotifications agentNotifications)
    {
        _agentNotifications = agentNotifications;
    }

    /// <summary>
    /// Handle method 
    /// </summary>
    /// <param name="e">Notification event</param>
    /// <param name="cancellationToken">cancelation token</param>
    public Task Handle(GamePrerequisitesInstallCompletedEvent e, CancellationToken cancellationToken)
    {
        // The client contract takes a plain int, so the GameId is cast to its underlying numeric
        // value.
        GameId gameId = e.GameId;

        _agentNotifications.RaiseGamePrerequisitesInstallCompleted((int)gameId);

        return Task.CompletedTask;
    }
}
