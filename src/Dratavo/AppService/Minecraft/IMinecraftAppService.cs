using System.Collections.Generic;
using System.IO.Compression;
using System.Threading.Tasks;
using FenlaLia.Contract.Minecraft;
using FenlaLia.Contract.Modpack;
using Dratavo.Domain.Projects.Operation;
using Dratavo.Domain.IO;
using Dratavo.Domain.Minecraft.Launcher;
using Dratavo.Domain.Minecraft.ModLoader;
using Dratavo.Domain.Modpacks;
using Dratavo.Domain.Minecraft.Profile;
using Dratavo.Domain.Operation;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Games.Minecraft.DesktopService;
using Dratavo.Games.Minecraft.DesktopService.Models;
using Dratavo.Domain.Platform;
using Dratavo.Games.Minecraft;
using Dratavo.AppService.Minecraft.Errors;
using Dratavo.AppService.Modpacks;
using Dratavo.AppService.Mods;
using Dratavo.AppService.Operation;
using Dratavo.Logging;
using Dratavo.Radium.Games.Instance;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Mods;
using Dratavo.Radium.DesktopService.Features.Mods.Models;
using Dratavo.Radium.Utilities;

namespace Dratavo.AppService.Minecraft
{
	/// <summary>
	/// Entry point for launcher location, instance tasks and the launch workflow.
	/// </summary>
	public interface IMinecraftAppService
	{
		Task InitializeAsync();

		/// <summary>
		/// Fetches the current Minecraft installation state.
		/// </summary>
		/// <returns><c>MinecraftInstallState</c> containing status code</returns>
		MinecraftInstallState GetInstallState();

		/// <summary>
		/// Validate a given directory as a launcher folder.
		/// </summary>
		/// <param name="targetFolder">Full path to the target folder</param>
		MinecraftLauncherFolderValidityResult IsValidLocation(string targetFolder);

		/// <summary>
		/// Retrieve the default Minecraft launcher installation direction.
		/// </summary>
		/// <returns>Full path of the default Minecraft launcher installation location</returns>
		string GetDefaultLocation();

		/// <summary>
		/// Retrieve the types of launcher supported by the current platform
		/// </summary>
		IEnumerable<LauncherType> GetLauncherTypes();

		/// <summary>
		/// (Optionally) installs the launcher if it is not present, and associates it with the App Suite.
		/// </summary>
		/// <param name="targetFolder">Full path of the folder where the install should be saved</param>
		Task ChangeLocationAsync(string targetFolder);

		MinecraftInstanceModel[] GetInstancesByModpackId(int modpackId);

		/// <summary>
		/// Cancel the current operation on a given instance.
		/// </summary>
		void CancelCurrentInstanceTask(string guid);

		/// <summary>
		/// Returns void despite the Async suffix, so callers cannot await completion and must rely
		/// on delegate callbacks.
		/// </summary>
		void CloneModpackAsync(CloneModpackRequestModel args);

		/// <summary>
		/// Queues the install of the modpack project's file as a new instance.
		/// </summary>
		Task CreateModpackAsync(int projectId, int fileId, string name, Dratavo.Domain.Games.InstallSource installSource, string operationId = null);

		void RepairInstance(string guid);

		/// <summary>
		/// Check if any launcher processes are running that would conflict with new profile creation.
		/// Gives the user a chance to close running clients if any are found.
		/// </summary>
		/// <returns>False if app suite should cancel install request, true to proceed.</returns>
		Task<bool> CheckLauncherProcessesAsync(bool terminate);

		/// <summary>
		/// (Optionally) installs the launcher if it is not present, and associates it with the App Suite.
		/// </summary>
		Task InstallLauncherAsync(string operationId);

		void RefreshInstances();

		/// <summary>
		/// Returns a structured DTO describing how a launch of this instance should look.
		/// </summary>
		McLaunchLayout GetLaunchLayout(string instanceId, bool afterValidation);

		Task ValidateLaunchVersionAsync(string instanceId, string operationId);

		/// <summary>
		/// Download a Forge hotfix jar.
		/// </summary>
		Task ApplyForgeHotfixAsync(string build);

		/// <summary>
		/// Write targeted fields in version.json.
		/// </summary>
		void WriteVersionJsonFields(string path, IReadOnlyList<McVersionJsonField> fields);

		/// <summary>
		/// Write an archive JSON to a path inside the target JAR.
		/// </summary>
		void InjectJarArchive(string jarPath, string archivePath);

		void StartLauncher(LauncherType launcherType, IReadOnlyDictionary<string, string> environmentVariables, string instanceId);
		/// <summary>
		/// Launch step, progress and completion calls share instanceId and operationId to tie
		/// reports to one launch attempt.
		/// </summary>
		void ReportLaunchStep(string instanceId, string operationId, McLaunchStep step);
		void ReportLaunchProgress(string instanceId, string operationId, int progress);
		bool IsCmdAutorunSet();
		void CompleteLaunch(string instanceId, string operationId, McLaunchOutcome outcome, string? errorReason, string? message);

		/// <summary>
		/// Writes the instance's modloader version.
		/// </summary>
		Task UpdateInstanceModloaderVersionAsync(string guid, string version);

		/// <summary>
		/// Enables or disables the installed addon (by project id) of an instance.
		/// </summary>
		void UpdateInstalledAddonEnabled(string guid, int addonId, bool enabled);

		/// <summary>
		/// File name of the instance's latest crash report, or null when it has none.
		/// </summary>
		string GetInstanceCrashlog(string guid);

		/// <summary>
		/// Registers the named crash log of the instance with the mods web service and queues its upload.
		/// </summary>
		Task SubmitInstanceCrashlogAsync(string guid, SubmitMinecraftInstanceCrashlogRequest request);

		/// <summary>
		/// The Java installation of the given executable, or null when it cannot be probed.
		/// </summary>
		Dratavo.Radium.Minecraft.DesktopService.Models.MinecraftJavaInfoModel GetJavaVersionInfoModel(string selectedJavaVersion);
	
		/// <summary>
		/// Queues the delete of the instance; deleteBackups removes its backups too.
		/// </summary>
		void DeleteModpack(string guid, bool deleteBackups);

		/// <summary>
		/// Queues the update of the instance's modpack to the file (a negative fileId picks the
		/// pending update), or its install as a new instance.
		/// </summary>
		Task UpdateModpackAsync(string guid, int fileId, bool asNewInstance);

		/// <summary>
		/// Launches the instance through the launcher; returns when the launch task has run.
		/// </summary>
		Task LaunchInstanceAsync(LaunchMinecraftInstanceRequest data);

		/// <summary>
		/// Launches the game through the launcher with its own profile; returns when the launch task has run.
		/// </summary>
		Task LaunchVanillaAsync(bool terminateRunningProcesses);

		/// <summary>
		/// Moves the launcher's install folder to the backups and installs the launcher again; returns when done.
		/// </summary>
		Task RepairInstallationAsync(bool terminateRunningProcesses);

		/// <summary>
		/// Queues the copy of the instance into a new sibling instance.
		/// </summary>
		void DuplicateModpack(string guid);

		/// <summary>
		/// Queues the import of an exported instance zip.
		/// </summary>
		void ImportInstance(string sourceZipPath, bool deleteSource);

		/// <summary>
		/// Queues the install of a new custom instance and returns its id at once.
		/// </summary>
		Task<System.Guid> CreateCustomInstanceAsync(CreateModpackRequestModel data);

		/// <summary>
		/// Starts the export of the instance; its outcome comes through the export completed event.
		/// </summary>
		void ExportInstance(string guid, ExportModpackRequestModel request);
}
}
