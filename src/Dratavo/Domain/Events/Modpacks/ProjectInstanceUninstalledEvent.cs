/*
 * Immutable MediatR notification about a project instance, also naming its container by a string
 * id and an integer type.
 */
using Dratavo.Domain.Modpacks;
using Dratavo.Domain.Projects;
using MediatR;

namespace Dratavo.Domain.Events.Modpacks
{
    public class ProjectInstanceUninstalledEvent : IEvent, INotification
    {
        public ProjectInstanceUninstalledEvent(ProjectInstance projectInstance, string containerInstanceId, int containerInstanceType)
        {
            ProjectInstance = projectInstance;
            ContainerInstanceId = containerInstanceId;
            ContainerInstanceType = containerInstanceType;
        }

        public ProjectInstance ProjectInstance { get; }
        public string ContainerInstanceId { get; }
        /// <summary>
        /// A plain int rather than an enum, so which container kind each number denotes is decided
        /// by the publisher.
        /// </summary>
        public int ContainerInstanceType { get; }
    }
}
