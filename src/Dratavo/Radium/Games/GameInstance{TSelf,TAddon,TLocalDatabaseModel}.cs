/*
 * Keeps the state of one game installation (installed mods keyed by their string ID, cached folder
 * scans keyed by folder name without regard to case, prerequisites, category sections and
 * preferences) and persists all instances of one concrete TSelf type as a JSON array of
 * TLocalDatabaseModel records in a file named after that type. Loading maps each record to TSelf
 * through the model mapper, runs InitAfterLoadFromDisk and registers the instance only if its
 * install folder exists; saving does nothing until a load has finished. Installs resolve a project
 * and a file, build a task through the install task factory and enqueue it, recording sync
 * transactions through partial methods. Change notifications go to the game instance repository,
 * or are collected per thread inside BeginChange scopes and sent once.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Common;
using Dratavo.Common.Base;
using Dratavo.Common.IO;
using Dratavo.Common.Threading;
using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Instance;
using Dratavo.Domain.Games.Prerequisites;
using Dratavo.Domain.Minecraft.ModLoader;
using Dratavo.Domain.ModSync;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Extensions;
using Dratavo.Logging;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Addons.PackageFormats;
using Dratavo.Radium.Core;
using Dratavo.Radium.DesktopService.Features.Mods.Events;
using Dratavo.Radium.InstallManagement;
using Newtonsoft.Json;

namespace Dratavo.Radium.Games
{
	/// <summary>
	/// Base of the game instances whose state is kept as <typeparamref name="TLocalDatabaseModel"/>
	/// records: one JSON file per instance type under the data folder, mapped to and from the
	/// instances by the model mapper. Holds the installed mods, cached scans, preferences and the
	/// install, uninstall and update operations that IGameInstance names.
	/// </summary>
	public abstract partial class GameInstance<TSelf, TAddon, TLocalDatabaseModel> : BaseModel, IGameInstance
		where TSelf : GameInstance<TSelf, TAddon, TLocalDatabaseModel>
		where TAddon : AddonInstance
	{
		/// <summary>
		/// Static fields of a generic class exist once per closed type, so each TSelf gets its own
		/// logger named after it, set in the static constructor.
		/// </summary>
		protected static LogCategory Logger;
		/// <summary>
		/// Also one lock per closed TSelf type, so it orders the reads and writes of that type's
		/// database file only, not those of other instance types.
		/// </summary>
		protected static readonly SmartLock _fileLock = new SmartLock("GameInstanceFileLock");
		/// <summary>
		/// Stays null if the static constructor could not build the path; LoadInstancesFromDisk
		/// then treats it as having no file to load.
		/// </summary>
		private static readonly string _fullFilePath;

		/// <summary>
		/// Both static events are raised with a null sender, since they concern every instance of
		/// this TSelf type rather than one.
		/// </summary>
		public static event EventHandler InstancesLoaded;
		public static event EventHandler InstancesSaved;
		/// <summary>
		/// Set in the finally block of LoadInstancesFromDisk, so it turns true even when loading
		/// failed; SaveInstancesToDisk checks it before writing.
		/// </summary>
		public static bool HasLoadedInstances { get; protected set; }

		/// <summary>
		/// When null, EnqueueInstall uses the shared add-on install task manager from the locator
		/// instead.
		/// </summary>
		protected InstallTaskManager _installTaskManager;

		/// <summary>
		/// Keyed by the mod's string ID, not its numeric ModID; every lookup by ModID scans the
		/// values one by one.
		/// </summary>
		private readonly ConcurrentDictionary<string, TAddon> _installedMods = new ConcurrentDictionary<string, TAddon>();
		/// <summary>
		/// OrdinalIgnoreCase makes folder paths that differ only in letter case share one entry,
		/// e.g. "C:\Game\Mods" and "c:\game\mods".
		/// </summary>
		private readonly ConcurrentDictionary<string, ScanResult> _cachedScans = new ConcurrentDictionary<string, ScanResult>(StringComparer.OrdinalIgnoreCase);
		/// <summary>
		/// Guarded by locking the list itself; readers get a copied array, never the live list.
		/// </summary>
		private readonly List<GamePrerequisite> _installedGamePrerequisites = new List<GamePrerequisite>();
		/// <summary>
		/// Never null: the Sections setter and InitializeSections always store an array, empty when
		/// there is nothing to hold.
		/// </summary>
		private CategorySection[] _sections = new CategorySection[0];
		private InstallToken _installToken;
		private string _installPath;
		private bool _isEnabled = true;
		private bool _isScanning;
		/// <summary>
		/// Only the default; derived types may override PreferenceReleaseType and store it
		/// elsewhere.
		/// </summary>
		private ProjectFileReleaseType _preferenceReleaseType = ProjectFileReleaseType.Release;

		static GameInstance()
		{
			Logger = new LogCategory(typeof(TSelf).Name);
			try
			{
				// For a TSelf class named Foo this gives DataPath\GameInstances\Foo.json, one file
				// per concrete instance type.
				_fullFilePath = Path.Combine(RadiumApp.DataPath, "GameInstances", typeof(TSelf).Name + ".json");
			}
			catch (Exception ex)
			{
				// Only logged; the type still loads, with _fullFilePath left null.
				Logger.Error(ex, "Unable to locate the game instance database.");
			}
		}

		protected GameInstance()
		{
			// Created signaled so a wait before any scan returns at once; TriggerScanStartedEvent
			// resets it and TriggerScanCompleteEvent sets it again.
			ScanWorkerComplete = new ManualResetEvent(true);
		}

		/// <summary>
		/// Builds a new instance rather than one loaded from disk. GameTypeID and the install path
		/// are set before InitializeSections, which reads Game (looked up by GameTypeID) and
		/// InstallPath to build the sections.
		/// </summary>
		protected GameInstance(int gameTypeID, string name, string installPath) : this()
		{
			Guid = Guid.NewGuid();
			GameTypeID = gameTypeID;
			Name = name;
			_installPath = installPath;
			InstallDate = DateTime.UtcNow;
			InitializeSyncProfile();
			InitializeSections();
			// Runs only when the locator and its adapter factory exist, and after the sections are
			// in place.
			BadServiceLocator.Instance?.GameInstanceGameAdapterFactory?.Create(this).InitAfterCreation();
		}

		protected override Dictionary<string, string[]> PropertyMap => null;

		#region Identity and state

		public Guid Guid { get; set; }
		public int GameTypeID { get; set; }
		public string Name { get; set; }
		public DateTime InstallDate { get; set; }
		public string GameVersion { get; set; }
		public string GameVersionFlavor { get; set; }
		public int? GameVersionTypeId { get; set; }
		public bool WasGameVersionTypeIdManuallyChanged { get; set; }
		public bool WasNameManuallyChanged { get; set; }
		public GameInstanceConversionData ConversionData { get; set; } = new GameInstanceConversionData();
		public GameInstanceScanStatus ScanStatus { get; set; }
		public DateTime LastPreviousMatchUpdate { get; set; }
		public DateTime LastRefreshAttempt { get; set; }
		public bool IsValid { get; set; }
		public bool IsInitialized { get; private set; }
		public bool HasSufficientPermissions { get; set; } = true;
		public bool RaisesLagunaEvents { get; set; } = true;
		public bool IsExternalInstallActive { get; set; }
		public EventWaitHandle ScanWorkerComplete { get; }

		public string InstallPath
		{
			get => _installPath;
			set => _installPath = value;
		}

		/// <summary>
		/// Looked up in the game repository on every read; null when the locator or repository is
		/// missing or the id is unknown.
		/// </summary>
		public Game Game
		{
			get
			{
				Game game = null;
				BadServiceLocator.Instance?.GameRepository?.TryGet(GameTypeID, out game);
				return game;
			}
		}

		public virtual CategorySection[] Sections
		{
			get => _sections;
			// Assigning null stores an empty array, keeping the never-null rule of _sections.
			set => _sections = value ?? new CategorySection[0];
		}

		public bool IsEnabled
		{
			get => _isEnabled;
			// The plain setter raises no change notification; SetIsEnabled does.
			set => _isEnabled = value;
		}

		public void SetIsEnabled(bool isEnabled)
		{
			// An unchanged value returns early, so no notification is sent for it.
			if (_isEnabled == isEnabled)
			{
				return;
			}

			_isEnabled = isEnabled;
			RaiseGameInstanceChanged(GameInstancesChangedReason.IsEnabledChanged);
		}

		public virtual MinecraftModLoaderVersion BaseModLoader { get; protected set; }

		public virtual InstallSource InstallSource { get; set; }

		/// <summary>
		/// Passed to the mod update service by GetLatestFile; false unless a derived type overrides
		/// it.
		/// </summary>
		public virtual bool ApplyGameVersionFilterOnAvailableUpdates => false;

		public virtual object LogData => new { Guid, GameTypeID, Name, InstallPath };

		public virtual InstallToken InstallToken
		{
			get => _installToken;
			set => _installToken = value;
		}

		/// <summary>
		/// An instance counts as installing only while its token exists and reports itself active.
		/// </summary>
		public bool IsInstalling => InstallToken != null && InstallToken.IsActive;

		public bool IsScanning => _isScanning;

		public bool IsBusy => IsInstalling || IsScanning;

		public abstract bool SupportsAddonSync { get; }

		public abstract bool DetermineIsValid();

		public abstract IEnumerable<int> ReservedAddonIds { get; }

		#endregion

		#region Preferences

		public bool PreferenceAlternateFile { get; set; }
		public bool PreferenceAutoInstallUpdates { get; set; }
		private bool _preferenceDeleteOrphanedDependencies;
		/// <summary>
		/// The public property has no setter, so the explicit IGameInstance setter below writes the
		/// field; a derived override of the getter may ignore that stored value.
		/// </summary>
		public virtual bool PreferenceDeleteOrphanedDependencies => _preferenceDeleteOrphanedDependencies;

		bool IGameInstance.PreferenceDeleteOrphanedDependencies
		{
			get => PreferenceDeleteOrphanedDependencies;
			set => _preferenceDeleteOrphanedDependencies = value;
		}
		public bool PreferenceDeleteSavedVariables { get; set; }
		public bool PreferenceProcessFileCommands { get; set; } = true;
		public bool PreferenceQuickDeleteLibraries { get; set; } = true;
		public string PreferenceModdingFolderPath { get; set; }
		public bool IsUsingModdingFolder => BadServiceLocator.Instance?.GameInstanceGameAdapterFactory?.Create(this).IsUsingModdingFolder ?? false;

		public virtual ProjectFileReleaseType PreferenceReleaseType
		{
			get => _preferenceReleaseType;
			protected set => _preferenceReleaseType = value;
		}

		/// <summary>
		/// Lets IGameInstance callers set the release type even though the public setter is
		/// protected.
		/// </summary>
		ProjectFileReleaseType IGameInstance.PreferenceReleaseType
		{
			get => PreferenceReleaseType;
			set => PreferenceReleaseType = value;
		}

		public void SetPreferenceReleaseType(ProjectFileReleaseType releaseType)
		{
			PreferenceReleaseType = releaseType;
			// Every mod re-evaluates its status under the new preference before one
			// UpdateCountsChanged notification goes out.
			foreach (TAddon mod in _installedMods.Values)
			{
				mod.RefreshStatus(true);
			}
			RaiseGameInstanceChanged(GameInstancesChangedReason.UpdateCountsChanged);
		}

		public virtual string ProfileImagePath { get; protected set; }

		public virtual void ChangeProfileImagePath(string path)
		{
			ProfileImagePath = path;
			// Reported with the Saved reason.
			RaiseGameInstanceChanged(GameInstancesChangedReason.Saved);
		}

		#endregion

		#region Installed mods

		public event EventHandler<CEventArgs<AddonInstance>> AddonLoaded;
		public event EventHandler AddonUninstalled;

		public AddonInstance[] InstalledMods
		{
			// Returns a copied array, so callers can't change the dictionary through it.
			get => _installedMods.Values.ToArray();
			set
			{
				_installedMods.Clear();
				// Items that are not TAddon are dropped without an error, and of two mods with the
				// same ID the later wins. Unlike AddModInstance, this sets no GameInstance and
				// raises no AddonLoaded; InitAfterLoadFromDisk sets the back reference for loaded
				// mods.
				foreach (TAddon mod in (value ?? new AddonInstance[0]).OfType<TAddon>())
				{
					_installedMods[mod.ID] = mod;
				}
			}
		}

		public AddonInstance[] InstalledAddons => InstalledMods.Where(m => m.IsInstalled).ToArray();

		public AddonInstance[] InstalledAddonsByModID => InstalledAddons.Where(m => m.ModID > 0).ToArray();

		/// <summary>
		/// Counts every held mod, installed or not, and folds repeated ModIDs into one.
		/// </summary>
		public IEnumerable<int> InstalledModIDs => _installedMods.Values.Select(m => m.ModID).Distinct().ToArray();

		public virtual int InstalledModsCount => _installedMods.Count;

		/// <summary>
		/// Counted live over all held mods each time it is read.
		/// </summary>
		public int PendingProjectUpdates => _installedMods.Values.Count(m => m.HasUpdate);

		public abstract AddonInstance CreateAddonInstance(int addonID, ProjectFile file);

		public abstract AddonInstance CreateLocalModInstance(ProjectFile file, string thumbnailUrl, IEnumerable<ModTags> tags, string name,
			string modFolderPath, Guid? modGuid = null, string author = null, bool isEnabled = true);

		public void AddModInstance(AddonInstance modInstance)
		{
			// The pattern match both checks and casts; a mod of another type is rejected with
			// ArgumentException instead of being stored.
			if (!(modInstance is TAddon mod))
			{
				throw new ArgumentException("A " + typeof(TSelf).Name + " holds " + typeof(TAddon).Name + " mods only.", nameof(modInstance));
			}

			// The back reference is set before the mod is stored, so AddonLoaded handlers see it
			// filled in.
			mod.GameInstance = this;
			_installedMods[mod.ID] = mod;
			AddonLoaded?.Invoke(this, new CEventArgs<AddonInstance>(mod));
		}

		public void RemoveInstalledMod(AddonInstance modInstance)
		{
			if (modInstance != null)
			{
				// Only drops the mod from memory: no files are deleted, no event is raised and
				// nothing is saved, unlike UninstallAddon.
				_installedMods.TryRemove(modInstance.ID, out _);
			}
		}

		public void TriggerModUninstalledEvent(AddonInstance modInstance)
		{
			// The sender is the mod itself, not this instance.
			AddonUninstalled?.Invoke(modInstance, EventArgs.Empty);
		}

		/// <summary>
		/// Replaces any mod of the same id with the given one and returns the one kept.
		/// </summary>
		public AddonInstance ProcessInstalledAddon(AddonInstance addon)
		{
			// Same ID replaces the stored mod, so the given instance is always the one returned.
			AddModInstance(addon);
			return addon;
		}

		/// <summary>
		/// Records a matched project file as installed: the installed mod of that project takes the
		/// file, or a new mod is created for it.
		/// </summary>
		public AddonInstance ProcessInstalledAddon(int addonID, ProjectFile file)
		{
			AddonInstance mod = GetAddonById(addonID);
			if (mod == null)
			{
				// No mod with this project id yet: a new one is created for it and announced
				// through AddonLoaded.
				mod = CreateAddonInstance(addonID, file);
				AddModInstance(mod);
			}
			else if (file != null)
			{
				// An existing mod takes the new file; a null file leaves it unchanged.
				mod.SetInstallFile(file);
			}
			return mod;
		}

		/// <summary>
		/// The project's latest file that this instance's release type, game version and alternate
		/// file preferences accept.
		/// </summary>
		public ProjectFile GetLatestFile(Project project)
		{
			return BadServiceLocator.Instance.ModUpdateService.GetLatestModFile(project, PreferenceReleaseType, GameVersion, PreferenceAlternateFile, true,
				ApplyGameVersionFilterOnAvailableUpdates, GameVersionTypeId);
		}

		/// <summary>
		/// The first mod with this ModID in dictionary order, which ConcurrentDictionary does not
		/// fix; so with two mods sharing a ModID, which one comes back is not set.
		/// </summary>
		public AddonInstance GetAddonById(int addonID) => _installedMods.Values.FirstOrDefault(m => m.ModID == addonID);

		/// <summary>
		/// This and the two ModID lookups below all use GetAddonById, so the int is read as a
		/// ModID; only the string overload looks up the dictionary key.
		/// </summary>
		public AddonInstance GetInstalledModByID(int installedModID) => GetAddonById(installedModID);

		public AddonInstance GetInstalledModByID(string installedModID) => installedModID != null && _installedMods.TryGetValue(installedModID, out var mod) ? mod : null;

		public AddonInstance GetInstalledModByModID(int modID) => GetAddonById(modID);

		public AddonInstance GetInstalledModByModId(int modID) => GetAddonById(modID);

		public IEnumerable<AddonInstance> GetInstalledModsByFilePath(string filePath)
		{
			if (string.IsNullOrEmpty(filePath))
			{
				return Enumerable.Empty<AddonInstance>();
			}

			// Each stored path is made absolute against InstallPath before comparing, e.g. a
			// stored "Mods\A\" with InstallPath "C:\G" matches "c:\g\mods\a".
			return _installedMods.Values.Where(m => m.FilePaths != null && m.FilePaths.Any(p => PathsEqual(ToFullPath(p), filePath))).ToArray();
		}

		public AddonInstance GetInstalledModByFilePath(string filePath) => GetInstalledModsByFilePath(filePath).FirstOrDefault();

		public bool IsAddonInstalled(int addonID) => GetAddonById(addonID)?.IsInstalled == true;

		public bool IsModInstalled(int modID) => IsAddonInstalled(modID);

		/// <summary>
		/// Whether the path is one of an installed mod's files; with checkEnabled, of an enabled
		/// one (a mod whose enabled state is unknown counts as enabled).
		/// </summary>
		public bool IsFileExists(string filePath, bool checkEnabled = true)
		{
			// IsEnabled is nullable: only an explicit false excludes a mod when checkEnabled is
			// set.
			return filePath != null && _installedMods.Values.Any(m => (!checkEnabled || m.IsEnabled != false) && m.IsFileExists(filePath));
		}

		/// <summary>
		/// Rooted paths, and every path when no install path is known, come back unchanged.
		/// </summary>
		private string ToFullPath(string path) => Path.IsPathRooted(path) || InstallPath == null ? path : Path.Combine(InstallPath, path);

		private static bool PathsEqual(string a, string b)
		{
			// Path.GetFullPath throws on an invalid path, and nothing here catches it; trailing
			// separators are trimmed so "X\" and "X" compare equal.
			return string.Equals(Path.GetFullPath(a).TrimEnd(Path.DirectorySeparatorChar), Path.GetFullPath(b).TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase);
		}

		#endregion

		#region Install, update, uninstall

		public Task<IInstallTask> InstallProjectAsync(int addonID, ProjectFile file, bool suppressTransaction, InstallSource installSource)
		{
			// Runs EnqueueInstall on the thread pool, so its exceptions come back through the
			// returned task rather than being thrown here.
			return Task.Run(() => EnqueueInstall(addonID, file, suppressTransaction, installSource, SyncTransactionType.Install));
		}

		public IInstallTask InstallAddOn(int addonID, ProjectFile file, bool ignoreTransaction = false)
		{
			// ignoreTransaction is passed on as suppressTransaction.
			return EnqueueInstall(addonID, file, ignoreTransaction, InstallSource.Default, SyncTransactionType.Install);
		}

		public IInstallTask UpdateAddOn(int addonID, ProjectFile file, bool suppressTransaction = false)
		{
			return EnqueueInstall(addonID, file, suppressTransaction, InstallSource.Default, SyncTransactionType.Update);
		}

		/// <summary>
		/// Builds the install task of one project file (the latest acceptable one when none is
		/// given) through the install task factory and queues it on this instance's install task
		/// manager. A sync transaction is recorded unless
		/// suppressed.
		/// </summary>
		protected virtual IInstallTask EnqueueInstall(int addonID, ProjectFile file, bool suppressTransaction, InstallSource installSource, SyncTransactionType transactionType)
		{
			var locator = BadServiceLocator.Instance;
			Project project = locator.ProjectRepository.GetProjectById(addonID);
			if (project == null)
			{
				// An unknown project throws instead of returning null.
				throw new InvalidOperationException($"Project {addonID} was not found.");
			}

			// No file asked for: the latest file this instance's preferences accept.
			file = file ?? GetLatestFile(project);
			if (file == null)
			{
				// Reached when no file was given and none passes this instance's preferences.
				throw new InvalidOperationException($"Project {addonID} has no file to install.");
			}

			// The request carries this instance's Guid so the task knows which game instance to
			// install into.
			var request = new ProjectVersionInstallRequest(Guid, new ProjectAdapter(project), file, installSource: installSource);
			IInstallTask task = locator.InstallTaskFactory.CreateAddOnInstallTask(null, request);
			(_installTaskManager ?? locator.InstallTaskManagerProvider.AddonInstallTaskManager).Enqueue(task);

			// Recorded after the task was queued and with the resolved file's Id, so a
			// default-file install records the file actually chosen.
			if (SupportsAddonSync && !suppressTransaction)
			{
				RecordSyncTransaction(transactionType, addonID, file.Id);
			}
			return task;
		}

		/// <summary>
		/// Deletes the installed mod's files (and saved variables when asked), drops it from the
		/// instance and records the removal for sync. With uninstallRequiredDependencies, the
		/// dependencies that no other installed mod needs go with it.
		/// </summary>
		public bool UninstallAddon(string addonID, bool suppressTransaction, bool uninstallRequiredDependencies, bool deleteSavedVariables, bool shouldReport = true)
		{
			// Unknown or null IDs throw, so callers must check the mod is held first.
			if (addonID == null || !_installedMods.TryGetValue(addonID, out TAddon mod))
			{
				throw new InvalidOperationException($"Mod {addonID} is not installed in {Name}.");
			}

			try
			{
				mod.DeleteFiles();
				if (deleteSavedVariables)
				{
					mod.DeleteSavedVariables();
				}
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Error deleting mod files", new { addonID });
				// Rethrown after logging; since removal comes later, a mod whose files could not
				// be deleted stays registered.
				throw;
			}

			// Removed before the dependency pass so the mod's own dependency list no longer counts
			// as a reason to keep them.
			RemoveInstalledMod(mod);

			if (uninstallRequiredDependencies && mod.InstalledFile?.Dependencies != null)
			{
				// Distinct handles each dependency once. E.g. A and C both need B: uninstalling A
				// finds C still needs B, so B stays; with C gone, B is removed too.
				foreach (int dependencyId in mod.InstalledFile.Dependencies.Select(d => d.AddonId).Distinct())
				{
					AddonInstance dependency = GetAddonById(dependencyId);
					// Checks every held mod, whether its IsInstalled flag is set or not.
					bool stillNeeded = _installedMods.Values.Any(m => m.InstalledFile?.Dependencies != null && m.InstalledFile.Dependencies.Any(d => d.AddonId == dependencyId));
					if (dependency != null && !stillNeeded)
					{
						// The recursive call also clears that dependency's own unneeded
						// dependencies, records its own transaction and queues its own save.
						UninstallAddon(dependency.ID, suppressTransaction, true, deleteSavedVariables, shouldReport);
					}
				}
			}

			if (SupportsAddonSync && !suppressTransaction)
			{
				// Deletes are recorded with file id 0 and the mod's ModID, not its string ID.
				RecordSyncTransaction(SyncTransactionType.Delete, mod.ModID, 0);
			}

			if (shouldReport)
			{
				TriggerModUninstalledEvent(mod);
			}
			// Queues a save of every instance of this type, not just this one.
			SaveToDisk();
			return true;
		}

		public void UpdateAll(bool isAutoUpdate, IAddonsInstallTaskTracker tracker = null)
		{
			// The query is copied to an array first, so the loop works on a fixed set. For auto
			// updates a mod's preference must be exactly true; null counts as no.
			foreach (AddonInstance mod in _installedMods.Values.Where(m => m.IncludeInUpdateAll && (!isAutoUpdate || m.GetPreferredAutoInstallUpdates() == true)).ToArray())
			{
				ProjectFile latest = mod.GetModLatestFile();
				// Mods with no acceptable newer file are skipped without error.
				if (latest != null)
				{
					UpdateAddOn(mod.ModID, latest);
				}
			}
		}

		public void CheckForUpdates(bool allowDuringInstall = false)
		{
			// Skipped during an install unless allowDuringInstall, so no counts are refreshed
			// while mods are being replaced.
			if (IsInstalling && !allowDuringInstall)
			{
				return;
			}

			foreach (TAddon mod in _installedMods.Values)
			{
				mod.RefreshStatus(true);
			}
			RaiseGameInstanceChanged(GameInstancesChangedReason.UpdateCountsChanged);
		}

		public void UpdateAutoUpdatable()
		{
			// Nothing happens unless the instance-wide auto install preference is on; each mod's
			// own preference is then checked in UpdateAll.
			if (PreferenceAutoInstallUpdates)
			{
				UpdateAll(true);
			}
		}

		public void RemoveAllAddons()
		{
			// Iterates a copy so removing entries can't disturb the enumeration; like
			// RemoveInstalledMod it deletes no files and saves nothing.
			foreach (TAddon mod in _installedMods.Values.ToArray())
			{
				RemoveInstalledMod(mod);
			}
		}

		#endregion

		#region Prerequisites

		public IEnumerable<GamePrerequisite> InstalledGamePrerequisites
		{
			get { lock (_installedGamePrerequisites) return _installedGamePrerequisites.ToArray(); }
			set
			{
				lock (_installedGamePrerequisites)
				{
					_installedGamePrerequisites.Clear();
					// A null value simply clears the list.
					_installedGamePrerequisites.AddRange(value ?? Enumerable.Empty<GamePrerequisite>());
				}
			}
		}

		public void AddInstalledGamePrerequisite(GamePrerequisite prerequisite)
		{
			lock (_installedGamePrerequisites)
			{
				// Keeps one prerequisite per project id; since null equals null, one with no
				// ProjectVersion replaces others that also have none.
				_installedGamePrerequisites.RemoveAll(p => p.ProjectVersion?.ProjectId == prerequisite.ProjectVersion?.ProjectId);
				_installedGamePrerequisites.Add(prerequisite);
			}
		}

		public void RemoveGamePrerequisiteByProjectId(int projectId)
		{
			lock (_installedGamePrerequisites)
			{
				_installedGamePrerequisites.RemoveAll(p => p.ProjectVersion?.ProjectId == projectId);
			}
		}

		#endregion

		#region Scans

		public event EventHandler ScanStarted;
		public event EventHandler<GameInstanceScanEventArgs> ScanComplete;

		/// <summary>
		/// Exposes the live dictionary, so changes through it bypass AddScanResult's null check.
		/// </summary>
		public ConcurrentDictionary<string, ScanResult> CachedScanResults => _cachedScans;

		/// <summary>The cached scans as stored on disk.</summary>
		public ScanResult[] CachedScans
		{
			get => _cachedScans.Values.ToArray();
			set
			{
				_cachedScans.Clear();
				// Goes through AddScanResult, so scans without a Foldername are dropped and, for
				// folders differing only in case, the later wins.
				foreach (ScanResult scan in value ?? new ScanResult[0])
				{
					AddScanResult(scan);
				}
			}
		}

		public ScanResult GetScanResult(string folderPath) => folderPath != null && _cachedScans.TryGetValue(folderPath, out ScanResult scan) ? scan : null;

		/// <summary>
		/// Scans all cached entries; with repeated fingerprints the match returned is not fixed.
		/// </summary>
		public ScanResult GetScanResultByFingerprint(long fingerprint) => _cachedScans.Values.FirstOrDefault(s => s.Fingerprint == fingerprint);

		public ScanResult GetScanResultByFingerprintAndPath(long fingerprint, string folderPath)
		{
			ScanResult scan = GetScanResult(folderPath);
			// Both the folder and the fingerprint must match; a folder whose content changed gives
			// null.
			return scan != null && scan.Fingerprint == fingerprint ? scan : null;
		}

		public void AddScanResult(ScanResult scanResult)
		{
			if (scanResult?.Foldername != null)
			{
				_cachedScans[scanResult.Foldername] = scanResult;
			}
		}

		public void RemoveScanResult(string folderPath)
		{
			if (folderPath != null)
			{
				_cachedScans.TryRemove(folderPath, out _);
			}
		}

		public void RemoveInvalidScans(Func<ScanResult, bool> predicate)
		{
			// The matches are copied first so removing them doesn't disturb the enumeration.
			foreach (ScanResult scan in _cachedScans.Values.Where(predicate).ToArray())
			{
				RemoveScanResult(scan.Foldername);
			}
		}

		public void ClearScanResults() => _cachedScans.Clear();

		public void TriggerScanStartedEvent()
		{
			// The flag and wait handle change before ScanStarted fires, so handlers already see
			// the instance as scanning.
			_isScanning = true;
			ScanWorkerComplete.Reset();
			ScanStarted?.Invoke(this, EventArgs.Empty);
		}

		public void TriggerScanCompleteEvent(GameInstanceScanStatus scanStatus, bool showNotification)
		{
			_isScanning = false;
			ScanStatus = scanStatus;
			// The handle is set before ScanComplete fires, so threads waiting on it may run before
			// the handlers.
			ScanWorkerComplete.Set();
			ScanComplete?.Invoke(this, new GameInstanceScanEventArgs(scanStatus, showNotification));
		}

		#endregion

		#region Folders

		public DirectoryInfo GetAddonInstallPath(CategorySection categorySection)
		{
			// No section given: the first of this instance's sections. Otherwise this instance's
			// copy with the same Id, or the passed section itself when none matches.
			CategorySection section = categorySection == null
				? Sections.FirstOrDefault()
				: Sections.FirstOrDefault(s => s.Id == categorySection.Id) ?? categorySection;
			if (section == null)
			{
				return null;
			}

			if (section.Directory == null && InstallPath != null)
			{
				// Fills in the folder on first use; when the passed section was not one of ours,
				// that caller-owned object is changed.
				section.SetDirectory(InstallPath);
			}
			return section.Directory;
		}

		public bool TrySetInstallPath(string installPath)
		{
			string previous = _installPath;
			_installPath = installPath;
			// Validation runs with the new path already in place and only when the game is known;
			// IsValid itself is not updated here.
			if (Game != null && !DetermineIsValid())
			{
				// A rejected path is rolled back, so the instance keeps its old path and sections.
				_installPath = previous;
				return false;
			}

			InitializeSections();
			return true;
		}

		/// <summary>
		/// Takes copies of the game's category sections whose folder stands on this platform, each
		/// pointed at this instance's install path (the game's own sections stay as they are).
		/// </summary>
		public void InitializeSections()
		{
			var sections = new List<CategorySection>();
			IEnumerable<CategorySection> gameSections = Game?.CategorySections;
			if (gameSections != null)
			{
				foreach (CategorySection section in gameSections)
				{
					// Sections with no path on this platform are left out of the instance.
					if (section.GetPlatformSafePath() == null)
					{
						continue;
					}

					// A copy, so SetDirectory changes only this instance's section and never the
					// game's shared one.
					var copy = new CategorySection
					{
						Id = section.Id, GameId = section.GameId, Name = section.Name, PackageType = section.PackageType, Path = section.Path,
						InitialInclusionPattern = section.InitialInclusionPattern, ExtraIncludePattern = section.ExtraIncludePattern, GameCategoryId = section.GameCategoryId
					};
					if (InstallPath != null)
					{
						copy.SetDirectory(InstallPath);
					}
					sections.Add(copy);
				}
			}
			_sections = sections.ToArray();
		}

		public void RepairFolderPermissions(RepairFolderPermissionsCallback callback = null)
		{
			bool success;
			try
			{
				var directory = new DirectoryInfo(InstallPath);
				// Only checks that the folder exists; HasSufficientPermissions is updated only
				// when no exception occurred.
				success = directory.Exists;
				HasSufficientPermissions = success;
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Unable to check folder permissions", LogData);
				success = false;
			}
			// The message is empty on success and a fixed text on failure.
			callback?.Invoke(success, success ? "" : "Folder permissions could not be repaired.");
		}

		public bool LaunchGame()
		{
			try
			{
				// Missing factory or game gives false; any exception is logged and also gives
				// false.
				return BadServiceLocator.Instance.GameInstanceGameAdapterFactory != null && Game != null && LaunchWithDefaultLauncher();
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Failed to launch game", LogData);
				return false;
			}
		}

		private bool LaunchWithDefaultLauncher()
		{
			// A launcher file is preferred; a game executable is used only when the game lists no
			// launcher.
			GameFile launcher = Game.GameFiles?.FirstOrDefault(f => f.FileType == GameFileType.Launcher) ?? Game.GameFiles?.FirstOrDefault(f => f.FileType == GameFileType.Game);
			if (launcher == null)
			{
				return false;
			}

			// FileName is joined to the install path, which also serves as the working directory.
			string path = Path.Combine(InstallPath, launcher.FileName);
			Dratavo.Platform.Adapter.Games.GameLauncher.Launch(path, InstallPath);
			return true;
		}

		#endregion

		#region Lifetime and persistence

		/// <summary>Gives the instance its sync profile when it has none (GameInstance{TSelf,TAddon,TLocalDatabaseModel}.Sync.cs).</summary>
		partial void InitializeSyncProfile();

		/// <summary>Records an install, update or removal for add-on sync (GameInstance{TSelf,TAddon,TLocalDatabaseModel}.Sync.cs).</summary>
		partial void RecordSyncTransaction(SyncTransactionType type, int addonID, int fileID);

		public virtual void Initialize()
		{
			// Runs once; later calls return without recomputing IsValid.
			if (IsInitialized)
			{
				return;
			}

			InitializeSections();
			IsValid = DetermineIsValid();
			IsInitialized = true;
		}

		public void InitAfterLoadFromDisk()
		{
			// A shallow copy taken before any change, so PerformMigration sees the values as
			// loaded; it shares the same dictionaries and lists as this instance.
			var previous = (TSelf)MemberwiseClone();
			InitializeSyncProfile();
			foreach (TAddon mod in _installedMods.Values)
			{
				// Loaded mods come through the InstalledMods setter, which doesn't set the back
				// reference, so it is set here.
				mod.GameInstance = this;
			}
			InitializeSections();
			var adapter = BadServiceLocator.Instance?.GameInstanceGameAdapterFactory?.Create(this);
			adapter?.Init();
			adapter?.PerformMigration(previous);
		}

		public virtual void PrepareForSerialization()
		{
		}

		public virtual void SaveToDisk()
		{
			// Only queues the write; the repository does the actual save of the whole type.
			BadServiceLocator.Instance?.GameInstanceRepository?.QueueSaveToDisk(typeof(TSelf));
		}

		public virtual void AddToDatabase()
		{
			BadServiceLocator.Instance.GameInstanceRepository.AddGameInstance(this);
		}

		public virtual bool RemoveFromDatabase()
		{
			return BadServiceLocator.Instance.GameInstanceRepository.Remove(Guid);
		}

		public Task CleanupAsync()
		{
			return Task.Run(() =>
			{
				foreach (ScanResult scan in _cachedScans.Values.ToArray())
				{
					string path = ToFullPath(scan.Foldername);
					// Relative folder names are resolved against the install path; entries whose
					// folder or file is gone are removed.
					if (!Directory.Exists(path) && !File.Exists(path))
					{
						RemoveScanResult(scan.Foldername);
					}
				}
			});
		}

		public void RaiseGameInstanceChanged(GameInstancesChangedReason reason, string info = null)
		{
			// When off, nothing is sent or collected, even inside a BeginChange scope.
			if (!RaisesLagunaEvents)
			{
				return;
			}

			// Inside a BeginChange scope on this thread the change is collected and notified once
			// when the scope ends.
			if (_notificationsAggregation.TryGetValue(Thread.CurrentThread.ManagedThreadId, out var changesInfo))
			{
				changesInfo.Reason.Add(reason);
				if (!string.IsNullOrEmpty(info))
				{
					changesInfo.Info.Add(info);
				}
				return;
			}

			// Outside any scope each change is sent at once as its own notification.
			BadServiceLocator.Instance?.GameInstanceRepository?.NotifyGameInstanceChanged(this, new GameInstanceChangesInfo(reason, info));
		}

		/// <summary>
		/// One pending batch per managed thread id; changes raised from other threads are not
		/// collected into it.
		/// </summary>
		private readonly ConcurrentDictionary<int, GameInstanceChangesInfo> _notificationsAggregation = new ConcurrentDictionary<int, GameInstanceChangesInfo>();

		public IDisposable BeginChange()
		{
			var threadId = Thread.CurrentThread.ManagedThreadId;
			// Only the outermost scope on a thread adds the entry; nested scopes get disposers
			// that do nothing. E.g. two nested scopes with two changes send one notification when
			// the outer one ends.
			bool isOuter = _notificationsAggregation.TryAdd(threadId, new GameInstanceChangesInfo());
			return new DisposeAction(() =>
			{
				// A scope that collected no reason sends nothing.
				if (isOuter && _notificationsAggregation.TryRemove(threadId, out var changesInfo) && changesInfo.Reason.Count > 0)
				{
					BadServiceLocator.Instance?.GameInstanceRepository?.NotifyGameInstanceChanged(this, changesInfo);
				}
			});
		}

		/// <summary>
		/// Reads this type's instances from its database file and adds those whose folder still
		/// exists to the repository.
		/// </summary>
		public static void LoadInstancesFromDisk()
		{
			try
			{
				TLocalDatabaseModel[] records;
				// The lock covers only reading the file; mapping and registering happen after it
				// is released.
				using (_fileLock.Enter())
				{
					if (_fullFilePath == null || !File.Exists(_fullFilePath))
					{
						Logger.Info("No game instances to load at " + _fullFilePath);
						records = new TLocalDatabaseModel[0];
					}
					else
					{
						// A file holding JSON null gives an empty array instead of null.
						records = JsonConvert.DeserializeObject<TLocalDatabaseModel[]>(File.ReadAllText(_fullFilePath)) ?? new TLocalDatabaseModel[0];
					}
				}

				var locator = BadServiceLocator.Instance;
				foreach (TLocalDatabaseModel record in records)
				{
					// Each record has its own try, so one bad record is logged and the rest still
					// load.
					try
					{
						TSelf instance = locator.ModelMapper.Map<TSelf>(record);
						instance.InitAfterLoadFromDisk();
						// Instances whose folder is gone are not registered; since saving writes
						// the repository's contents, the next save leaves them out of the file.
						if (instance.InstallPath != null && Directory.Exists(instance.InstallPath))
						{
							locator.GameInstanceRepository.AddGameInstance(instance, false, false);
						}
					}
					catch (Exception ex)
					{
						Logger.Error(ex, "Failed to load a game instance");
					}
				}
				// The count is of records read, including ones that failed or were skipped.
				Logger.Info($"Loaded {records.Length} game instances");
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Failed to load game instances from " + _fullFilePath);
			}
			finally
			{
				// Set in finally so saves are allowed and InstancesLoaded fires even after a
				// failed load.
				HasLoadedInstances = true;
				InstancesLoaded?.Invoke(null, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Writes every instance of this type in the repository to its database file. Nothing is
		/// written before the instances were loaded, so an early save cannot wipe the file.
		/// </summary>
		public static void SaveInstancesToDisk()
		{
			// Guards against writing an empty set over a file that was never read.
			if (!HasLoadedInstances)
			{
				Logger.Warn("Game instances were saved before they were loaded; nothing written.");
				return;
			}

			var locator = BadServiceLocator.Instance;
			TSelf[] instances = locator.GameInstanceRepository.GetAllOfType<TSelf>().ToArray();
			foreach (TSelf instance in instances)
			{
				// Each instance prepares itself before mapping, so the records reflect that final
				// state.
				instance.PrepareForSerialization();
			}

			// Mapping and serializing run outside the lock; only the write to disk is locked.
			TLocalDatabaseModel[] records = instances.Select(i => locator.ModelMapper.Map<TLocalDatabaseModel>(i)).ToArray();
			string json = JsonConvert.SerializeObject(records, Formatting.Indented);
			using (_fileLock.Enter())
			{
				// Creates the GameInstances folder if needed so the first save can write the file.
				Directory.CreateDirectory(Path.GetDirectoryName(_fullFilePath));
				File.WriteAllText(_fullFilePath, json);
			}
			InstancesSaved?.Invoke(null, EventArgs.Empty);
		}

		#endregion
	}
}
