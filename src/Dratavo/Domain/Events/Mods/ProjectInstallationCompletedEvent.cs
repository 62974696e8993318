/*
 * MediatR notification carrying a single ProjectInstance, set in the constructor and read-only
 * afterward.
 */
using Dratavo.Domain.Modpacks;
using Dratavo.Domain.Projects;
using MediatR;

namespace Dratavo.Domain.Events.Mods
{
    public class ProjectInstallationCompletedEvent : IEvent, INotification
    {
        public ProjectInstallationCompletedEvent(ProjectInstance projectInstance)
        {
            ProjectInstance = projectInstance;
        }

        public ProjectInstance ProjectInstance { get; }
    }
}
