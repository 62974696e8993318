/*
 * Relays a project instance change to the agent notifications service with the collection id, the
 * collection type and the instance itself.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Domain.Events.Modpacks;
using MediatR;

namespace Dratavo.Domain.Events.Handling.Projects
{
    internal class ProjectInstanceChangedEventHandler : INotificationHandler<ProjectInstanceChangedEvent>
    {
        private readonly IAgentNotifications _agentNotifications;

        public ProjectInstanceChangedEventHandler(IAgentNotifications agentNotifications)
        {
            _agentNotifications = agentNotifications;
        }

        public Task Handle(ProjectInstanceChangedEvent notification, CancellationToken cancellationToken)
        {
            // A null instance throws InvalidOperationException before anything is raised, so
            // listeners never get a null instance; the exception goes back to whoever published
            // the event.
            if (notification.ProjectInstance == null)
            {
                throw new InvalidOperationException("ProjectInstanceChangedEvent invalid ProjectInstance.");
            }

            _agentNotifications.RaiseProjectInstanceChanged(notification.ProjectCollectionId, notification.ProjectCollectionType, notification.ProjectInstance);

            return Task.CompletedTask;
        }
    }
}
