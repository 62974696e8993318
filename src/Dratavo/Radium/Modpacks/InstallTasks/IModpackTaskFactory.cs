using System.Collections.Generic;
using Dratavo.Domain.Games;
using Dratavo.Domain.Modpacks;
using Dratavo.Domain.Modpacks.Export;
using Dratavo.Domain.Modpacks.Projects;
using Dratavo.Domain.Projects;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Modpacks.Import;

namespace Dratavo.Radium.Modpacks.InstallTasks
{
    /// <summary>
    /// Creates tasks that add projects to a modpack or delete a modpack.
    /// </summary>
    public interface IModpackTaskFactory
    {
        /// <summary>
        /// Pass progressOnly as true for a task that reports progress only.
        /// </summary>
        IInstallTask CreateInstallProjectsToModpackTask(IInstallTask parentInstallTask, string operationId, ModpackInstance modpackInstance, ProjectToIntallInfo[] projectsToInstall, bool progressOnly = false);
        /// <summary>
        /// Deletes the modpack under the parent task.
        /// </summary>
        IInstallTask DeleteModpackTask(IInstallTask parentInstallTask, string modpackId, string operationId);
        /// <summary>
        /// Exports the instance's selected files and projects to a modpack zip.
        /// </summary>
        ExportModpackTask CreateExportModpackTask(string installPath, GameId gameId, IEnumerable<IProjectInstance> projects, string instanceId, ExportModpackSelectionItem selectionRoot, string exportPath, string profileName, string packageVersion, string imagePath, int? recommendedRam = null, bool excludeJarsFromOverrides = false, string operationId = null);
        /// <summary>
        /// Installs the modpack project's file as a new modpack instance.
        /// </summary>
        IInstallTask CreateInstallModpackTask(int projectId, int fileId, string operationId);
        /// <summary>
        /// Imports a modpack zip through the game's import strategy; the instance is created when the task is built.
        /// </summary>
        IInstallTask CreateImportModpackTask(IConcreteModpacksImportService strategy, string sourceZipPath, bool deleteSource, IReadOnlyList<string> excludedFiles);
    }
}
