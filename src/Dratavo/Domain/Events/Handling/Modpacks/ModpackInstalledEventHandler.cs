/*
 * Relays a finished modpack installation to the agent notifications service with seven fields from
 * the event: the game, operation, modpack, project and file ids, plus the name and thumbnail URL.
 * Nothing is looked up or awaited.
 */
using Dratavo.Domain.Events.Modpacks;
using MediatR;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Domain.Events.Handling.Modpacks;

public class ModpackInstalledEventHandler : INotificationHandler<ModpackInstalledEvent>
{
    private readonly IAgentNotifications _agentNotifications;

    public ModpackInstalledEventHandler(IAgentNotifications agentNotifications)
    {
        _agentNotifications = agentNotifications;
    }

    public Task Handle(ModpackInstalledEvent notification, CancellationToken cancellationToken)
    {
        _agentNotifications.RaiseModpackInstalled(notification.GameId, notification.OperationId, notification.ModpackId, notification.ProjectId, notification.FileId, notification.Name, notification.ThumbnailUrl);

        return Task.CompletedTask;
    }
}
