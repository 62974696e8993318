using Dratavo.Radium.InstallManagement;
using Dratavo.Domain.Modpacks;
using Dratavo.Radium.Modpacks.Models;

namespace Dratavo.Radium.Modpacks.InstallTasks
{
    /// <summary>
    /// Creates install tasks that create, import, export and delete modpacks, optionally nested
    /// under a parent task.
    /// </summary>
    public interface IModpackInstallTaskFactory
    {
        /// <summary>
        /// reportsStatus defaults to Always, so the new task reports its status unless the caller
        /// chooses otherwise.
        /// </summary>
        ModpackInstallTask CreateModpackInstallTask(IInstallTask parentInstallTask, string requestedProfileName, string author, string gameVersion, int gameVersionTypeId, string profileImagePath, int gameID, InstallTaskReportsStatusType reportsStatus = InstallTaskReportsStatusType.Always);

        IInstallTask CreateImportModpackInstallTask(string fileName);

        /// <summary>
        /// Exports a <see cref="ModpackInstance" />.
        /// </summary>
        /// <returns>A <see cref="ExportModpackInstallTask" />.</returns>
        /// <param name="instance">The <see cref="ModpackInstance" />.</param>
        /// <param name="selectionRoot">The <see cref="ExportModpackSelectionItem" />.</param>
        /// <param name="exportPath">The export path.</param>
        /// <param name="profileName">The profile name.</param>
        /// <param name="packageVersion">The profile version.</param>
        ExportModpackInstallTask CreateExportModpackInstallTask(ModpackInstance instance, ExportModpackSelectionItem selectionRoot, string exportPath, string profileName, string packageVersion);
        /// <summary>
        /// Deletes the modpack with the given ID as a child of the parent task.
        /// </summary>
        IInstallTask DeleteModpackTask(IInstallTask parentInstallTask, string modpackId);
    }
}
