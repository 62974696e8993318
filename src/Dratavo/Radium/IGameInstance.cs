/*
 * Declares the core contract of a game instance on top of IDomainGameInstance: game and version
 * identity, state flags, per-instance preferences, prerequisites, a cache of scan results, scan
 * events, and lifecycle calls from initialization through saving, cleanup and removal. The scan
 * cache can be reached directly or through the add, get, remove and clear methods, which look
 * results up by folder path, by fingerprint or by both. AddOnInstallTask uses two members here: it
 * asks GetAddonInstallPath for the target folder, and it calls SaveToDisk once the installed mod
 * has been swapped.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Instance;
using Dratavo.Domain.Games.Prerequisites;
using Dratavo.Domain.Minecraft.ModLoader;
using Dratavo.Domain.Projects.Files;
using Dratavo.Radium.Addons.PackageFormats;
using Dratavo.Radium.DesktopService.Features.Mods.Events;
using Dratavo.Radium.Games;

namespace Dratavo.Radium
{
	/// <summary>
	/// One installed copy of a game that mods are managed for: its folders, preferences, cached
	/// file scans and installed mods. The members that name installed mods stand in
	/// IGameInstance.Mods.cs.
	/// </summary>
	public partial interface IGameInstance : IDomainGameInstance
	{
		int GameTypeID { get; }
		/// <summary>
		/// The new modifier hides the base interface's InstallPath. Code that holds the object as
		/// IDomainGameInstance binds to that member, not to this settable one.
		/// </summary>
		new string InstallPath { get; set; }
		int? GameVersionTypeId { get; set; }
		bool WasGameVersionTypeIdManuallyChanged { get; set; }
		bool WasNameManuallyChanged { get; set; }
		string GameVersionFlavor { get; }
		GameInstanceConversionData ConversionData { get; }
		MinecraftModLoaderVersion BaseModLoader { get; }
		object LogData { get; }

		bool IsEnabled { get; set; }
		void SetIsEnabled(bool isEnabled);
		bool IsValid { get; set; }
		bool IsInitialized { get; }
		bool IsBusy { get; }
		bool IsInstalling { get; }
		/// <summary>
		/// Collects the changes made on this thread until the returned scope is disposed, then
		/// notifies them once.
		/// </summary>
		IDisposable BeginChange();
		bool IsScanning { get; }
		bool HasSufficientPermissions { get; }
		bool RaisesLagunaEvents { get; }
		bool SupportsAddonSync { get; }
		/// <summary>
		/// As an EventWaitHandle, it lets a thread block with WaitOne until the handle is
		/// signalled.
		/// </summary>
		EventWaitHandle ScanWorkerComplete { get; }
		DateTime LastPreviousMatchUpdate { get; set; }
		DateTime LastRefreshAttempt { get; set; }

		bool PreferenceAlternateFile { get; set; }
		bool PreferenceAutoInstallUpdates { get; set; }
		bool PreferenceDeleteOrphanedDependencies { get; set; }
		bool PreferenceDeleteSavedVariables { get; set; }
		bool PreferenceProcessFileCommands { get; set; }
		bool PreferenceQuickDeleteLibraries { get; set; }
		string PreferenceModdingFolderPath { get; set; }
		/// <summary>
		/// True when the game's instance adapter keeps the mods in the shared modding folder.
		/// </summary>
		bool IsUsingModdingFolder { get; }
		ProjectFileReleaseType PreferenceReleaseType { get; set; }
		void SetPreferenceReleaseType(ProjectFileReleaseType releaseType);

		string ProfileImagePath { get; }
		void ChangeProfileImagePath(string path);

		IEnumerable<int> ReservedAddonIds { get; }
		IEnumerable<int> InstalledModIDs { get; }
		int InstalledModsCount { get; }
		int PendingProjectUpdates { get; }

		IEnumerable<GamePrerequisite> InstalledGamePrerequisites { get; }
		void AddInstalledGamePrerequisite(GamePrerequisite prerequisite);
		void RemoveGamePrerequisiteByProjectId(int projectId);

		/// <summary>Scan results keyed by their section-relative path.</summary>
		ConcurrentDictionary<string, ScanResult> CachedScanResults { get; }
		ScanResult GetScanResult(string folderPath);
		ScanResult GetScanResultByFingerprint(long fingerprint);
		ScanResult GetScanResultByFingerprintAndPath(long fingerprint, string folderPath);
		void AddScanResult(ScanResult scanResult);
		void RemoveScanResult(string folderPath);
		void RemoveInvalidScans(Func<ScanResult, bool> predicate);
		void ClearScanResults();

		event EventHandler ScanStarted;
		event EventHandler<GameInstanceScanEventArgs> ScanComplete;
		void TriggerScanStartedEvent();
		void TriggerScanCompleteEvent(GameInstanceScanStatus scanStatus, bool showNotification);

		/// <summary>
		/// Callers must handle null here. AddOnInstallTask checks for it and fails the install with
		/// InstallTaskFailedException instead of copying.
		/// </summary>
		DirectoryInfo GetAddonInstallPath(CategorySection categorySection);
		bool TrySetInstallPath(string installPath);
		bool DetermineIsValid();
		void Initialize();
		void InitializeSections();
		void InitAfterLoadFromDisk();
		void PrepareForSerialization();
		void SaveToDisk();
		bool RemoveFromDatabase();
		/// <summary>
		/// CleanupAsync is the only lifecycle member here that returns a Task. The other lifecycle
		/// calls return void or bool.
		/// </summary>
		Task CleanupAsync();
		void RemoveAllAddons();
		void CheckForUpdates(bool allowDuringInstall = false);
		void UpdateAutoUpdatable();
		bool LaunchGame();
		void RepairFolderPermissions(RepairFolderPermissionsCallback callback = null);
		void RaiseGameInstanceChanged(GameInstancesChangedReason reason, string info = null);
	}
}
