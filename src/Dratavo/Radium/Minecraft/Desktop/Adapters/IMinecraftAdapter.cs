/*
 * Declares the contract a desktop adapter offers for managing Minecraft game instances, on top of
 * what it inherits from IDesktopAdapter. Events report changes to instances, settings, categories,
 * install queues, scans, addons and unknown mods, and the progress and completion of per-instance
 * tasks. Methods cover the instance lifecycle (create, duplicate, update, repair, import, export,
 * launch, delete), addon and featured-content browsing, per-instance property setters, and
 * launcher, Java and Minecraft-location settings. Almost every instance operation is keyed by the
 * instance's Guid, and results come back as result objects or info models from the Models
 * namespaces.
 */
using System;
using Dratavo.AddOns;
using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Desktop.Models.Addons;
using Dratavo.Radium.Desktop.Models.Settings.Laguna;
using Dratavo.Radium.Minecraft.Desktop.Models;
using Dratavo.Radium.Minecraft.Models;

namespace Dratavo.Radium.Minecraft.Desktop.Adapters
{
	public interface IMinecraftAdapter : IDesktopAdapter
	{
		/// <summary>
		/// There is a change in the game instances.
		/// </summary>
		event EventHandler<MinecraftInstancesChangedEventArgs> MinecraftInstancesChanged;

		/// <summary>
		/// A minecraft instance was launched.
		/// </summary>
		event EventHandler<MinecraftInstanceLaunchedEventArgs> MinecraftInstanceLaunched;

		/// <summary>
		/// There was a change in one or more of the settings related to minecraft.
		/// </summary>
		event EventHandler<MinecraftSettingsChangedEventArgs> MinecraftSettingsChanged;

		/// <summary>
		/// Reports progress of a task running on an instance; its argument type is the general
		/// game-instance one, while the matching completion event below uses a Minecraft-specific
		/// type.
		/// </summary>
		event EventHandler<GameInstanceTaskProgressEventArgs> MinecraftInstanceTaskProgress;

		/// <summary>
		/// A task for the specified instance has been completed.
		/// </summary>
		event EventHandler<MinecraftInstanceTaskCompletedEventArgs> MinecraftInstanceTaskCompleted;

		/// <summary>
		/// The auto install has completed.
		/// </summary>
		event EventHandler<MinecraftLauncherInstallCompletedEventArgs> MinecraftLauncherInstallCompleted;

		/// <summary>
		/// Fired when the category list changed
		/// </summary>
		event EventHandler<MinecraftCategoriesChangedEventArgs> MinecraftCategoriesChanged;

		/// <summary>
		/// Fired when install and update queues go available on or unavailable
		/// </summary>
		event EventHandler<InstallQueueIsAvailableChangedEventArgs> InstallQueueIsAvailableChanged;

		/// <summary>
		/// Fired when an instance updates its scan state
		/// </summary>
		event EventHandler<GameInstanceIsScanningChangedEventArgs> GameInstanceIsScanningChanged;

		/// <summary>
		/// Fired when an instance scan completed
		/// </summary>
		event EventHandler<GameInstanceScanCompletedEventArgs> GameInstanceScanCompleted;

		/// <summary>
		/// Raised when the set of addons installed in an instance changes; RefreshAddonInstances
		/// takes the same instance Guid.
		/// </summary>
		event EventHandler<AddonInstancesChangedEventArgs> AddonInstancesChanged;

		/// <summary>
		/// Pairs with GetUnknownModResults, which returns the current results for an instance.
		/// </summary>
		event EventHandler<UnknownModResultsChangedEventArgs> UnknownModResultsChanged;

		void InitializeMinecraft();

		MinecraftVersionInfo[] GetMinecraftVersions();

		/// <summary>
		/// Takes a game version string rather than an ID, so callers pass a VersionString such as
		/// one from a MinecraftVersionInfo.
		/// </summary>
		ModloaderVersionInfo[] GetModloaderVersions(string minecraftVersion);

		InstallMinecraftLauncherResult InstallMinecraftLauncher();

		bool IsMinecraftLauncherInstalled();

		void TrimBackups();

		/// <summary>
		/// Builds an instance from caller-given values; CreateModpackInstance instead starts from
		/// an addon ID. The modloader name is optional and defaults to null.
		/// </summary>
		CreateMinecraftInstanceResult CreateCustomInstance(string name, string author, string minecraftVersionString, string modloaderName = null);

		/// <summary>
		/// When omitted, fileID is -1 and name is null.
		/// </summary>
		CreateMinecraftInstanceResult CreateModpackInstance(int addonID, int fileID = -1, string name = null);

		/// <summary>
		/// createAsNewInstance is a flag that separates updating in place from producing a separate
		/// instance.
		/// </summary>
		UpdateMinecraftInstanceResult UpdateMinecraftInstance(Guid minecraftGameInstanceID, int fileID = -1, bool createAsNewInstance = false);

		CreateMinecraftInstanceResult DuplicateMinecraftInstance(Guid minecraftGameInstanceID, string name = null);

		/// <summary>
		/// The caller chooses whether the instance's backups are deleted along with it.
		/// </summary>
		DeleteMinecraftInstanceResult DeleteMinecraftInstance(Guid minecraftGameInstanceID, bool deleteBackups);

		MinecraftGameInstanceInfo GetMinecraftInstance(Guid minecraftGameInstanceID);

		MinecraftGameInstanceInfo[] GetMinecraftInstances();

		LaunchMinecraftInstanceResult LaunchMinecraftInstance(Guid minecraftGameInstanceID);

		void OpenMinecraftInstanceFolder(Guid minecraftGameInstanceID);

		void OpenMinecraftInstanceWebsite(Guid minecraftGameInstanceID);

		string BrowseForProfileImportPackage();

		ImportMinecraftInstanceResult ImportMinecraftInstance(string sourcePath);

		/// <summary>
		/// Returns the root of a tree of export items; the caller can change the selection flags
		/// and hand the tree back as rootNode to ExportMinecraftInstance.
		/// </summary>
		MinecraftExportItemInfo GetOverridesForExport(Guid minecraftGameInstanceID);

		ExportMinecraftInstanceResult ExportMinecraftInstance(Guid minecraftGameInstanceID, string exportPath, string packageName, string packageVersion, MinecraftExportItemInfo rootNode);

		string BrowseForExportPackageLocation(string packageName, string packageVersion);

		void CancelMinecraftInstanceTask(Guid minecraftGameInstanceID);

		MinecraftGameInstanceInfo[] GetInstalledMinecraftInstances(int addonID);

		string GetDefaultMinecraftRoot();

		RepairMinecraftInstanceResult RepairMinecraftVersion(Guid minecraftGameInstanceID);

		/// <summary>
		/// Pages with index and count; sectionID here is the enum type, whereas
		/// GetCategoryIDsBySection takes a plain int. gameVersion defaults to null.
		/// </summary>
		AddonInfo[] GetAddonsByPage(
				string search,
				int categoryID,
				BrowsableAddonSort sort,
				int index,
				int count,
				bool isSortDescending,
				bool isFeaturedContent,
				MinecraftCategorySectionType sectionID,
				string gameVersion = null);

		AddonCategoryInfo GetCategory(int categoryID);

		int[] GetCategoryIDsBySection(int sectionID);

		void UpdateMinecraftInstanceName(Guid minecraftGameInstanceID, string newName);

		void UpdateMinecraftInstanceIsUnlocked(Guid minecraftGameInstanceID, bool isUnlocked);

		void UpdateMinecraftInstanceIsMemoryOverride(Guid minecraftGameInstanceID, bool isMemoryOverride);

		void UpdateMinecraftInstanceMemory(Guid minecraftGameInstanceID, int allocatedMemory);

		void UpdateMinecraftInstanceModloaderVersion(Guid minecraftGameInstanceID, string modloaderName);

		void UpdateMinecraftInstancePreferredReleaseType(Guid minecraftGameInstanceID, FileType preferredReleaseType);

		/// <summary>
		/// Sets the same values as the single-property setters above, except the modloader version,
		/// in one call.
		/// </summary>
		void UpdateMinecraftInstanceProperties(Guid minecraftGameInstanceID, string name, bool isUnlocked, bool isMemoryOverride, int allocatedMemory, FileType preferredReleaseType);

		void RefreshAddonInstances(Guid gameInstanceID);

		/// <summary>
		/// Unknown mods are addressed by instance Guid plus their name, the same key used to
		/// uninstall or toggle them.
		/// </summary>
		UnknownModResultInfo GetUnknownModResult(Guid minecraftGameInstanceID, string name);

		UnknownModResultInfo[] GetUnknownModResults(Guid minecraftGameInstanceID);

		void UninstallUnknownModResult(Guid minecraftGameInstanceID, string name);

		void ToggleAddonInstanceEnabledState(Guid minecraftGameInstanceID, int addonID, bool shouldEnable);

		void ToggleUnknownModresultEnabledState(Guid minecraftGameInstanceID, string name, bool shouldEnable);

		void ValidateAddonInstanceEnabledState(Guid minecraftGameInstanceID);

		string[] GetFeaturedContentKeys();

		MinecraftFeaturedContentInfo GetFeaturedContentByKey(string key);

		MinecraftFeaturedContentInfo GetFeaturedContentByCategoryName(string categoryName);

		MinecraftSettings GetMigrationSettings();

		bool IsValidMinecraftLocation(string newLocation);

		/// <summary>
		/// The bool result reports whether the change happened; IsValidMinecraftLocation offers a
		/// separate check on a candidate path.
		/// </summary>
		bool ChangeMinecraftLocation(string newLocation, bool installLauncher);

		/// <summary>
		/// refresh defaults to false.
		/// </summary>
		MinecraftJavaInfo[] GetInstalledJavaVersions(bool refresh = false);
	}
}
