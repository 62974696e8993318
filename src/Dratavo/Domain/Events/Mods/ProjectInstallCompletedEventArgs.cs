/*
 * Payload for a project install result, holding the instance, an outcome code, an update flag and
 * an optional message; unlike ImportModpackCompletedEventArgs it does not derive from EventArgs.
 */
namespace Dratavo.Domain.Events.Mods
{
    using Dratavo.Domain.Modpacks;
    using Dratavo.Domain.Projects;

    public class ProjectInstallCompletedEventArgs
    {
        public ProjectInstallCompletedEventArgs(ProjectInstance projectInstance, ProjectInstallCode code, bool isUpdate, string message = null)
        {
            ProjectInstance = projectInstance;
            Code = code;
            IsUpdate = isUpdate;
            Message = message;
        }

        public ProjectInstance ProjectInstance { get; private set; }
        public ProjectInstallCode Code { get; private set; }
        public bool IsUpdate { get; private set; }
        /// <summary>
        /// Null when the caller omits it, and like every property here it cannot change after
        /// construction.
        /// </summary>
        public string Message { get; private set; }
    }
}
