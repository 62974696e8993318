/*
 * Relays a failed modpack installation to the agent notifications service.
 */
using Dratavo.Domain.Events.Modpacks;
using MediatR;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Domain.Events.Handling.Modpack;

public class ModpackInstallationFailedEventHandler : INotificationHandler<ModpackInstallationFailedEvent>
{
    private readonly IAgentNotifications _agentNotifications;

    public ModpackInstallationFailedEventHandler(IAgentNotifications agentNotifications)
    {
        _agentNotifications = agentNotifications;
    }
    public Task Handle(ModpackInstallationFailedEvent notification, CancellationToken cancellationToken)
    {
        // The error message comes first, ahead of the project id, error reason and instance id,
        // unlike the id-first order the other relays use.
        _agentNotifications.RaiseModpackInstallationFailed(notification.ErrorMessage, notification.ProjectId, notification.ErrorReason, notification.InstanceId);

        return Task.CompletedTask;
    }
}
