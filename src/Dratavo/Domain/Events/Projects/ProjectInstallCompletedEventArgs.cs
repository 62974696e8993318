/*
 * Plain argument object, not a MediatR notification, bundling a ProjectInstance with its
 * ProjectInstallCode, an update flag and an optional message.
 */
namespace Dratavo.Domain.Events.Projects
{
    using Dratavo.Domain.Projects;

    /// <summary>
    /// Represents the project install completed event args.
    /// </summary>
    public class ProjectInstallCompletedEventArgs {
        /// <summary>
        /// Setters are private, so these values are fixed once the constructor has run.
        /// </summary>
        public ProjectInstance ProjectInstance { get; private set; }
        public ProjectInstallCode Code { get; private set; }
        public bool IsUpdate { get; private set; }
        public string Message { get; private set; }
        public ProjectInstallCompletedEventArgs(ProjectInstance projectInstance, ProjectInstallCode code,
            bool isUpdate, string message = null) {
            ProjectInstance = projectInstance;
            Code = code;
            IsUpdate = isUpdate;
            Message = message;
        }
    }
}
