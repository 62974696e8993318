/*
 * Immutable MediatR notification pairing an uninstalled ProjectInstance with its collection id and
 * InstanceType.
 */
namespace Dratavo.Domain.Events.Modpacks
{
    using MediatR;
    using Dratavo.Domain.Projects;

    public class ProjectUninstalledEvent : IEvent, INotification {
        /// <summary>
        /// The instance comes first here, while RaiseProjectUninstalled takes it last, so code that
        /// connects the two must reorder the arguments.
        /// </summary>
        public ProjectUninstalledEvent(ProjectInstance projectInstance, string projectCollectionId, InstanceType projectCollectionType) {
            ProjectInstance = projectInstance;
            ProjectCollectionId = projectCollectionId;
            ProjectCollectionType = projectCollectionType;
        }

        public ProjectInstance ProjectInstance { get; }
        public string ProjectCollectionId { get; }
        public InstanceType ProjectCollectionType { get; }
    }
}
