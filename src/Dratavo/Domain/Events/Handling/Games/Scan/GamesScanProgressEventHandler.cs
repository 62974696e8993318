/*
 * Relays games scan progress to the agent notifications service: the current volume's label and
 * index, the total volume count, the progress value, and the root and current folders.
 */
using MediatR;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Domain.Events.Games.Scan;

namespace Dratavo.Domain.Events.Handling.Games.Scan;

public class GamesScanProgressEventHandler : INotificationHandler<GamesScanProgressEvent>
{
    private readonly IAgentNotifications _agentNotifications;
    public GamesScanProgressEventHandler(IAgentNotifications agentNotifications)
    {
        _agentNotifications = agentNotifications;
    }
    public Task Handle(GamesScanProgressEvent notification, CancellationToken cancellationToken)
    {
        // Values pass through unchanged; Progress is not clamped or scaled here.
        _agentNotifications.RaiseGamesScanProgress(notification.CurrentVolumeLabel, notification.CurrentVolumeIndex, notification.TotalVolumeCount, notification.Progress, notification.RootFolder, notification.CurrentFolder);

        return Task.CompletedTask;
    }
}
