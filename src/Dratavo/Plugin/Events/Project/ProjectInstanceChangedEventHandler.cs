/*
 * Passes project instance changes on to clients through agent notifications. Handle converts the
 * event's project instance to a client model with ToProjectInstanceModel and raises it along with
 * the event's modpack id. A null project instance on the event throws InvalidOperationException. A
 * conversion that yields null is logged as a warning, and no notification is raised.
 */
using FenlaLia.Contract.Agent;
using Dratavo.Domain.Events.Modpacks;
using Dratavo.Logging;
using Dratavo.Radium.Modpacks.Extensions;

using MediatR;

using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Plugin.Events.Project;

internal class ProjectInstanceChangedEventHandler : INotificationHandler<ProjectInstanceChangedEvent>
{
    private readonly ILogger _logger;
    private readonly IAgentNotifications _agentNotifications;

    /// <summary>
    /// Creates a new <see cref="ProjectInstanceChangedEventHandler" />
    /// </summary>
    public ProjectInstanceChangedEventHandler(
        ILogger logger,
        IAgentNotifications agentNotifications)
    {
        _logger = logger;
        _agentNotifications = agentNotifications;
    }

    /// <summary>
    /// Handles the ProjectInstanceChangedEvent
    /// </summary>
    /// <exception cref="InvalidOperationException"></exception>
    public Task Handle(ProjectInstanceChangedEvent notification, CancellationToken cancellationToken)
    {
        if (notification.ProjectInstance == null)
        {
            throw new InvalidOperationException("ProjectInstanceChangedEvent invalid ProjectInstance.");
        }

        var projectInstance = notification.ProjectInstance.ToProjectInstanceModel();
        // The event's instance is not null at this point, but the conversion itself can still
        // return null, so this is checked separately.
        if (projectInstance == null)
        {
            Logger.Warn("Aborting ProjectInstanceChanged event publish. Project instance is null");
            return Task.CompletedTask;
        }

        _agentNotifications.RaiseProjectInstanceChanged(notification.ModpackId, projectInstance);

        return Task.CompletedTask;
    }
}
