/*
 * Declares the asynchronous modpack instance operations: creating, importing, installing,
 * updating, backing up, restoring and deleting instances, plus the single steps behind them. Most
 * Internal methods key their work on an instance or modpack id and an operation id, and several
 * return a result type whose data a later step takes as input. The Minecraft update steps take the
 * same instance id, operation id and file id. InternalMcUpdateCompleteAsync takes the
 * OperationCompletionReason for the update.
 */
using Dratavo.Domain.Modpacks.Create;
using Dratavo.Domain.Modpacks.Projects;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Domain.Projects.Operation;
using System.Threading.Tasks;

namespace Dratavo.Domain.Modpacks
{
    /// <summary>
    /// Application level modpack instance service
    /// </summary>
    /// <remarks>Singleton</remarks>
    public interface IModpackInstanceService
    {
        Task<string> CreateModpackAsync (CreateModpackArgs args);
        Task<DeleteInstanceFilesResult> DeleteInstanceFilesAsync (string installPath);
        Task<bool> RemoveInstanceFromStoreAsync (string modpackId);
        /// <summary>
        /// instancesToKeep is a count, and the method returns no result, so callers get no report
        /// of how many backups were removed.
        /// </summary>
        Task TrimInstanceBackupsAsync (string modpackId, int instancesToKeep);
        Task CheckForUpdatesAsync (string modpackId);
        Task UpdateInstalledFileAvailabilityAsync (ModpackInstance modpackInstance);
        /// <summary>
        /// gameVersionTypeId is the only nullable argument here, so an instance can be created
        /// without a version type id.
        /// </summary>
        Task<InternalCreateInstanceResult> InternalCreateInstanceAsync (string name, int gameId, int projectId, int fileId, string gameVersion, int? gameVersionTypeId, string author, string manifestImage, string tempFolderPath);
        Task InternalSaveInstanceToDiskAsync ();
        Task InternalDeleteInstanceAsync (string instanceId, string operationId);
        Task InstallProjectsBatchAsync (string modpackId, string operationId, ProjectToIntallInfo[] files);
        Task<CreateMcInstanceResult> InternalCreateMcInstanceAsync (string name, string installPath, string mcVersion, int projectId, string profileImagePath, string manifestJson);
        /// <summary>
        /// Takes the whole list of manifest mod loader entries with the Minecraft version and
        /// returns a single ResolveModLoaderVersionResult for the instance.
        /// </summary>
        Task<ResolveModLoaderVersionResult> InternalResolveModLoaderVersionAsync (string instanceId, string mcVersion, System.Collections.Generic.List<ManifestModLoaderEntry> manifestModLoaders);
        /// <summary>
        /// The excluded files come as a string array here, while ImportModpackAsync takes them as
        /// an IReadOnlyList&lt;string&gt;.
        /// </summary>
        Task InternalRunModpackInstallerForImportAsync (string instanceId, string operationId, string tempDir, string[] excludedFiles);
        Task InternalMcSaveInstanceToDiskAsync (string instanceId);
        Task InternalSetInstanceInstallActiveAsync (string instanceId, bool active);
        Task<ResolveMcInstancePathsResult> InternalResolveMcInstancePathsAsync (string tempFolderPath, string sanitizedName, string manifestImage);
        Task<GetAvailableInstancePathResult> InternalGetAvailableInstancePathAsync (int gameId, string parentDir, string name);
        Task InternalDuplicateMcInstanceFileAsync (string sourceInstallPath, string destInstallPath, string name);
        Task<ImportMcInstanceFromPathResult> InternalImportMcInstanceFromPathAsync (string installPath);
        Task<McUpdatePrepareResult> InternalMcUpdatePrepareAsync (string instanceId, int fileId);
        Task InternalMcUpdateGetAddonFileAsync (string instanceId, string operationId, int fileId);
        Task InternalMcUpdateBackupInstanceAsync (string instanceId, string operationId, int fileId, bool backupInstance);
        /// <summary>
        /// Its McUpdateInstalledPackProjects result is what InternalMcUpdateInstallModpackAsync
        /// takes as installedPack, so this read has to run before that install step.
        /// </summary>
        Task<McUpdateInstalledPackProjects> InternalMcUpdateReadInstalledPackProjectsAsync (string instanceId, string operationId, int fileId);
        Task InternalMcUpdateDeleteOverridesAsync (string instanceId, string operationId, int fileId);
        Task InternalMcUpdateInstallAddonAsync (string instanceId, string operationId, int fileId);
        /// <summary>
        /// installedPack comes from InternalMcUpdateReadInstalledPackProjectsAsync, and
        /// replaceExistingWorlds is the only flag of this step.
        /// </summary>
        Task InternalMcUpdateInstallModpackAsync (string instanceId, string operationId, int fileId, McUpdateInstalledPackProjects installedPack, bool replaceExistingWorlds);
        Task InternalMcUpdateApplyMetadataAsync (string instanceId, string operationId, int fileId);
        Task InternalMcUpdateCompleteAsync (string instanceId, OperationCompletionReason reason);
        /// <summary>
        /// Unlike InternalMcInstallModpackAsync, it takes no instance or operation id, only the
        /// project, file, install path and install source.
        /// </summary>
        Task<McInstallPrepareResult> InternalMcInstallPrepareAsync (int projectId, int fileId, string installPath, Games.InstallSource installSource);
        Task<McInstallModpackResult> InternalMcInstallModpackAsync (string instanceId, string operationId, int projectId, int fileId);
        Task InternalMcInstallCancelCleanupAsync (string instanceId);
        Task<ModpackInstallPrepareResult> InternalModpackInstallPrepareAsync (int projectId, int fileId);
        Task<CreateCustomInstanceResult> InternalCreateCustomInstanceAsync (string name, int gameId, string author, string gameVersion, string profileImagePath, string groupId);
        Task<ModpackUpdatePrepareResult> InternalModpackUpdatePrepareAsync (string modpackId);
        Task<ModpackFileResult> InternalGetModpackFileAsync (int projectId, int fileId);
        /// <summary>
        /// InternalRestoreModpackInstanceAsync and InternalDeleteModpackBackupAsync both take a
        /// backupPath string rather than this ModpackBackupResult.
        /// </summary>
        Task<ModpackBackupResult> InternalBackupModpackInstanceAsync (string modpackId, string operationId);
        Task InternalSetModpackInstalledFileAsync (string modpackId, int fileId);
        Task InternalRestoreModpackInstanceAsync (string modpackId, string backupPath, string snapshot);
        Task InternalDeleteModpackBackupAsync (string backupPath);
        /// <summary>
        /// Builds the instance from the zip with the game's import flow and queues the rest of the import.
        /// </summary>
        Task ImportModpackAsync (int gameId, string sourceZipPath, bool deleteSource, System.Collections.Generic.IReadOnlyList<string> excludedFiles);
        Task<Import.GetModpackZipInfoResult> GetModpackZipInfoAsync (string sourceZipPath);
        /// <summary>
        /// deleteBackups applies to Minecraft instances; a generic modpack is deleted with its folder.
        /// </summary>
        Task DeleteModpackAsync (string modpackId, bool deleteBackups, string operationId);
    }
}
