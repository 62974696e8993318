/*
 * Builds install tasks, each linked to a parent or root task. The tasks cover deleting files,
 * installing an addon from a version request, installing a project within a modpack, and
 * installing project or game prerequisites into a game instance identified by string id.
 */
using System.IO;
using Dratavo.Domain.Games;
using Dratavo.Domain.Operation;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;

namespace Dratavo.Radium.InstallManagement
{
    public interface IInstallTaskFactory
    {
        /// <summary>
        /// The single and multiple status formats are passed separately and both default to null.
        /// ignoreCancellation defaults to false, and a null reportsStatus leaves the report type
        /// unspecified.
        /// </summary>
        IInstallTask CreateDeleteFilesInstallTask(
            IInstallTask rootInstallTask,
            FileInfo[] files,
            string singleStatusMessageFormat = null,
            string multipleStatusMessageFormat = null,
            bool ignoreCancellation = false,
            ProgressReportType? reportsStatus = null);

        IInstallTask CreateAddOnInstallTask(IInstallTask parentInstallTask, ProjectVersionInstallRequest projectVersionInstallRequest);

        /// <summary>
        /// New projects default to unlocked and enabled; parentModpackProjectId is nullable, so a
        /// project without a parent modpack project can pass null.
        /// </summary>
        IInstallTask CreateProjectInstallTask(IInstallTask parentInstallTask, Project project, string modpackId, int projectId, int fileId,  
            int? parentModpackProjectId, bool isLocked = false, bool isEnabled = true);

        IInstallTask CreateProjectPrerequisitesInstallTask(IInstallTask parentInstallTask, GameId gameId, string gameInstanceId, int projectId);

        /// <summary>
        /// Installs the game's own prerequisites into the game instance with the given guid.
        /// </summary>
        IInstallTask CreateGamePrerequisitesInstallTask(IInstallTask parentInstallTask, GameId gameId, string guid);
    }
}
