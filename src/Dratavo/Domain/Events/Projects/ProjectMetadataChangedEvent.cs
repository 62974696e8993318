namespace Dratavo.Domain.Events.Projects
{
    using MediatR;
    using Dratavo.Domain.Projects;

    /// <summary>
    /// Represents a project metadata changed event.
    /// </summary>
    public class ProjectMetadataChangedEvent : IEvent, INotification {
        public Project Project { get; private set; }
        /// <summary>
        /// Raised when a project's metadata changes; the project reference is stored as given.
        /// </summary>
        public ProjectMetadataChangedEvent(Project project) {
            Project = project;
        }
    }
}
