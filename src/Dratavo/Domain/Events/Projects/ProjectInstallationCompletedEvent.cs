namespace Dratavo.Domain.Events.Projects
{
    using MediatR;
    using Dratavo.Domain.Projects;

    /// <summary>
    /// Represents a <see cref="Project"/> installation completed event.
    /// </summary>
    public class ProjectInstallationCompletedEvent : IEvent, INotification {
        /// <summary>
        /// Raised when a project instance has finished installing; the instance is stored as passed
        /// in.
        /// </summary>
        public ProjectInstallationCompletedEvent(ProjectInstance projectInstance)
        {
            ProjectInstance = projectInstance;
        }

        public ProjectInstance ProjectInstance { get; }
    }
}
