/*
 * Immutable MediatR notification pairing a ProjectInstance with the id and InstanceType of its
 * collection.
 */
namespace Dratavo.Domain.Events.Modpacks
{
    using MediatR;
    using Dratavo.Domain.Projects;

    public class ProjectInstanceChangedEvent : IEvent, INotification {
        /// <summary>
        /// The order here is instance, id, type, while RaiseProjectInstanceChanged takes id, type,
        /// instance; instanceType is stored in ProjectCollectionType.
        /// </summary>
        public ProjectInstanceChangedEvent(ProjectInstance projectInstance, string projectCollectionId, InstanceType instanceType) {
            ProjectInstance = projectInstance;
            ProjectCollectionId = projectCollectionId;
            ProjectCollectionType = instanceType;
        }

        public ProjectInstance ProjectInstance { get; }
        public string ProjectCollectionId { get; }
        public InstanceType ProjectCollectionType { get; }
    }
}
