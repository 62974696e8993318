/*
 * Tells clients that a project instance was uninstalled. Handle throws if the event has no project
 * instance. It converts the instance to a client model, logging and returning early if the result
 * is null. It then pairs the model with a container built from the event's container instance id
 * and type. The two are wrapped in a ProjectInstanceUninstalledClientEvent and raised only when
 * the notifications service is present.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using MediatR;

using Dratavo.Logging;
using Dratavo.Domain.Events.Modpacks;
using FenlaLia.Contract.Agent;
using Dratavo.Radium.Modpacks.Extensions;
using FenlaLia.Contract.Project;
using FenlaLia.Contract.Instance;

namespace Dratavo.Plugin.Events.Project;

internal class ProjectInstanceUninstalledEventHandler : INotificationHandler<ProjectInstanceUninstalledEvent>
{
    private readonly ILogger _logger;
    private readonly IAgentNotifications _agentNotifications;

    public ProjectInstanceUninstalledEventHandler(ILogger logger, IAgentNotifications agentNotifications)
    {
        _logger = logger;
        _agentNotifications = agentNotifications;
    }

    public Task Handle(ProjectInstanceUninstalledEvent notification, CancellationToken cancellationToken)
    {
        if (notification.ProjectInstance == null)
        {
            throw new InvalidOperationException("ProjectInstanceChangedEvent invalid ProjectInstance.");
        }

        var projectInstance = notification.ProjectInstance.ToProjectInstanceModel();
        if (projectInstance == null)
        {
            _logger.Warn("Aborting ProjectInstanceChanged event publish. Project instance is null");
            return Task.CompletedTask;
        }

        // The container id and type come straight from the event, so the client can tell which
        // container the project was removed from.
        var containerInstance = new ContainerInstanceModel(notification.ContainerInstanceId, notification.ContainerInstanceType);
        var projectInstanceUninstalledEvent = new ProjectInstanceUninstalledClientEvent(containerInstance, projectInstance);
        _agentNotifications?.RaiseProjectInstanceUninstalled(projectInstanceUninstalledEvent);

        return Task.CompletedTask;
    }
}
