using Dratavo.Domain.Projects;

namespace Dratavo.Domain.Modpacks
{
    /// <summary>
    /// Changes the status of a project within a modpack instance
    /// </summary>
    /// <remarks>Singleton</remarks>
    public interface IProjectStatusService
    {
        /// <summary>
        /// Sets the status of one project inside the given modpack instance.
        /// </summary>
        void ChangeProjectStatus (ProjectInstance instance, string modpackId, ModStatus status);
    }
}
