using FenlaLia.Contract.Agent;
using FenlaLia.Contract.Games.Scan;
using Dratavo.Domain.Events.Games.Scan;

using MediatR;

using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Plugin.Events.Games.Scan;

/// <summary>
/// Games Scan progress event handler
/// </summary>
public class GamesScanProgressEventHandler : INotificationHandler<GamesScanProgressEvent>
{
    private readonly IAgentNotifications _agentNotifications;

    /// <summary>
    /// Creates a new <see cref="GamesScanProgressEventHandler"/>.
    /// </summary>
    /// <param name="agentNotifications">Use agentnotification event to raise changed games</param>
    public GamesScanProgressEventHandler(IAgentNotifications agentNotifications)
    {
        _agentNotifications = agentNotifications;
    }

    /// <summary>
    /// Handle method 
    /// </summary>
    /// <param name="notification">Notification event</param>
    /// <param name="cancellationToken">cancelation token</param>
    public Task Handle(GamesScanProgressEvent notification, CancellationToken cancellationToken)
    {
        // Copies the domain progress fields into the client event in constructor order: volume
        // label, volume index, total volumes, progress, root folder, current folder.
        var eventModel = new GamesScanProgressChangedClientEvent(
            notification.CurrentVolumeLabel,
            notification.CurrentVolumeIndex,
            notification.TotalVolumeCount,
            notification.Progress,
            notification.RootFolder,
            notification.CurrentFolder
        );

        _agentNotifications.RaiseGamesScanProgress(eventModel);

        return Task.CompletedTask;
    }
}
