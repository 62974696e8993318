/*
 * Declares the mod side of a game instance: the installed add-on lists, lookups by add-on id,
 * installed-mod id, mod id or file path, and the calls that create, register, remove and install
 * add-ons. AddOnInstallTask uses them in a fixed order. It calls GetInstalledModByModID for the
 * earlier version and CreateAddonInstance for the new one, then RemoveInstalledMod on the earlier
 * one, AddModInstance on the new one, and finally SaveToDisk.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.Common;
using Dratavo.Domain.Games;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Radium.Addons;
using Dratavo.Radium.InstallManagement;

namespace Dratavo.Radium
{
	/// <summary>
	/// The members of a game instance that name its installed mods (AddonInstance) and their
	/// install tasks.
	/// </summary>
	public partial interface IGameInstance
	{
		AddonInstance[] InstalledMods { get; }
		AddonInstance[] InstalledAddons { get; }
		AddonInstance[] InstalledAddonsByModID { get; }

		event EventHandler<CEventArgs<AddonInstance>> AddonLoaded;
		event EventHandler AddonUninstalled;

		/// <summary>
		/// AddOnInstallTask sets file paths, the enabled state and the lock state on the returned
		/// instance before it passes the instance to AddModInstance.
		/// </summary>
		AddonInstance CreateAddonInstance(int addonID, ProjectFile file);
		AddonInstance CreateLocalModInstance(ProjectFile file, string thumbnailUrl, IEnumerable<ModTags> tags, string name,
			string modFolderPath, Guid? modGuid = null, string author = null, bool isEnabled = true);
		void AddModInstance(AddonInstance modInstance);
		/// <summary>
		/// AddOnInstallTask calls this on the earlier version just before it calls AddModInstance
		/// on the new one.
		/// </summary>
		void RemoveInstalledMod(AddonInstance modInstance);
		void TriggerModUninstalledEvent(AddonInstance modInstance);
		AddonInstance ProcessInstalledAddon(AddonInstance addon);
		AddonInstance ProcessInstalledAddon(int addonID, ProjectFile file);
		ProjectFile GetLatestFile(Project project);

		AddonInstance GetAddonById(int addonID);
		AddonInstance GetInstalledModByID(int installedModID);
		AddonInstance GetInstalledModByID(string installedModID);
		/// <summary>
		/// AddOnInstallTask passes the project id here and treats a null result as a first install.
		/// </summary>
		AddonInstance GetInstalledModByModID(int modID);
		IEnumerable<AddonInstance> GetInstalledModsByFilePath(string filePath);
		bool IsAddonInstalled(int addonID);
		bool IsFileExists(string filePath, bool checkEnabled = true);

		Task<IInstallTask> InstallProjectAsync(int addonID, ProjectFile file, bool suppressTransaction, InstallSource installSource);
		IInstallTask InstallAddOn(int addonID, ProjectFile file, bool ignoreTransaction = false);
		IInstallTask UpdateAddOn(int addonID, ProjectFile file, bool suppressTransaction = false);
		bool UninstallAddon(string addonID, bool suppressTransaction, bool uninstallRequiredDependencies, bool deleteSavedVariables, bool shouldReport = true);
		void UpdateAll(bool isAutoUpdate, IAddonsInstallTaskTracker tracker = null);
	}
}
