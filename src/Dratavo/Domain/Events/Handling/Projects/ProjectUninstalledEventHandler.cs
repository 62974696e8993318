/*
 * Relays an uninstalled project to the agent notifications service with the collection id, the
 * collection type and the removed instance, after rejecting a null instance.
 */
using Dratavo.Domain.Events.Modpacks;
using MediatR;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Domain.Events.Handling.Projects;

internal class ProjectUninstalledEventHandler : INotificationHandler<ProjectUninstalledEvent>
{
    private readonly IAgentNotifications _agentNotifications;
    public ProjectUninstalledEventHandler(IAgentNotifications agentNotifications)
    {
        _agentNotifications = agentNotifications;
    }
    public Task Handle(ProjectUninstalledEvent notification, CancellationToken cancellationToken)
    {
        if (notification.ProjectInstance == null)
        {
            throw new InvalidOperationException("ProjectInstanceChangedEvent invalid ProjectInstance.");
        }

        // The ?. skips the call when no notifications service was injected, while the null check
        // above still throws.
        _agentNotifications?.RaiseProjectUninstalled(notification.ProjectCollectionId, notification.ProjectCollectionType, notification.ProjectInstance);

        return Task.CompletedTask;
    }
}
