/*
 * Represents one Minecraft install folder, vanilla or built from a modpack, on top of the generic
 * GameInstance base. It holds the game version, mod loader, memory, Java and play-time settings,
 * and from them derives the launcher paths of the version folder, jar and json. The loader's
 * version JSON is parsed whenever BaseModLoader is set, and ProfileVersion and
 * InheritedVersionPath read the parsed result. Install progress flows from an InstallToken's
 * property changes, through the subscription made in SetInstallToken, into MinecraftPubSub events.
 * Persistence goes through the model mapper and minecraftinstance.json in the install folder, and
 * version changes are queued as install tasks that roll back on failure.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Dratavo.Logging;
using Dratavo.Common.Base;
using Dratavo.Extensions;
using Dratavo.Common.Extensions;
using Dratavo.Common.IO;
using Dratavo.Common.Threading;
using Dratavo.Domain.Events.Modpacks;
using Dratavo.Domain.Games;
using Dratavo.Domain.Minecraft.ModLoader;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Domain.Projects.Operation;
using Dratavo.Domain.Settings.Minecraft;
using Dratavo.Games.Minecraft.DesktopService;
using Dratavo.Games.Minecraft.DesktopService.Models;
using Dratavo.Games.Minecraft.InstallTasks;
using Dratavo.Games.Minecraft.Models;
using Dratavo.Radium;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Addons.PackageFormats;
using Dratavo.Radium.Core;
using Dratavo.Radium.DesktopService.Features.Mods.Events;
using Dratavo.Radium.DesktopService.Features.Mods.Extensions;
using Dratavo.Radium.Extensions;
using Dratavo.Radium.Games;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Minecraft;
using Dratavo.Radium.Minecraft.Launcher;
using Dratavo.Radium.Utilities;
using Dratavo.Domain.Minecraft.Launcher;

namespace Dratavo.Games.Minecraft
{
	/// <summary>The minecraft game instance is responsible for managing an individual users
	/// minecraft game installs. This can be a modpack install as well.</summary>
	[JsonObject(MemberSerialization.OptIn)]
	[System.Reflection.Obfuscation(Exclude = true)]
	public class MinecraftGameInstance : GameInstance<MinecraftGameInstance, AddonInstance, MinecraftGameInstanceLocalDatabaseModel>, IModpackInstance
	{
		/// <summary>
		/// Creates the shared log category once for the type, before any instance or static member
		/// is used.
		/// </summary>
		static MinecraftGameInstance()
		{
			Logger = new LogCategory("MinecraftGameInstance");
		}

		/// <summary>
		/// Parsed form of BaseModLoader.VersionJson, reset and rebuilt by
		/// TryExtractMinecraftVersionJson. It is null when there is no loader or when the loader
		/// carries no version JSON.
		/// </summary>
		private MinecraftVersionJson _minecraftVersionJson;
		private InstallSource _installSource;
		private MinecraftModLoaderVersion _baseModLoader;
		private String _javaArgsOverride = null;
		private Dictionary<String, String> _environmentVariablesOverride = null;
		private JavaVersionOverride? _javaVersionOverride = null;
		private DateTime _lastPlayed = default(DateTime);
		private Int32 _playedCount = 0;
		private Int64 _timePlayed = 0;
		private MinecraftModpackManifest _manifest;
		private DateTime _fileDate;
		private AddonInstance _installedModpack;
		/// <summary>
		/// Kept in step with InstallToken: SetInstallToken either drops this operation or hands it
		/// the new token.
		/// </summary>
		private InstallOperation _installOperation;

		/// <summary>
		/// Sets only the install task manager; every other field keeps its default until something
		/// assigns it.
		/// </summary>
		private MinecraftGameInstance()
		{
			_installTaskManager = BadServiceLocator.Instance.InstallTaskManagerProvider.MinecraftInstallTaskManager;
		}

		public MinecraftGameInstance(String name, String installPath, String gameVersion,
			Int32 modpackProjectID, ProjectFile modpackAddonFile, String groupId)
			: base((int)GameId.Minecraft, name, installPath)
		{
			// An empty game version is rejected up front because GameVersionNumeric and the
			// ProfileVersion of an instance without a loader both derive from it.
			if (gameVersion.IsNullOrEmpty())
			{
				throw new ArgumentNullException("gameVersion");
			}
			_installTaskManager = BadServiceLocator.Instance.InstallTaskManagerProvider.MinecraftInstallTaskManager;
			GameVersion = gameVersion;
			_modpackProjectID = modpackProjectID;
			GroupId = groupId;
			if (modpackAddonFile != null)
			{
				ModpackFileID = modpackAddonFile.Id;
				// A modpack file also records the pack itself as an AddonInstance of this
				// instance. With a null file, ModpackFileID stays 0 and InstalledModpack stays
				// null.
				InstalledModpack = new AddonInstance(modpackProjectID, modpackAddonFile, this);
			}
		}

		// install tracking
		public override InstallToken InstallToken
		{
			get => base.InstallToken;
			// Setting the token directly drops the current InstallOperation unless the new token
			// is that operation's own token.
			set => SetInstallToken(value, clearInstallOperation: true);
		}
		public InstallOperation InstallOperation
		{
			get => _installOperation;
			set
			{
				_installOperation = value;
				// Passes false so the operation just stored is kept and given its own token, not
				// cleared.
				SetInstallToken(value?.Token, clearInstallOperation: false);
			}
		}

		private void InstallTokenOnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Maps each token property that changed to a progress reason and republishes it;
			// property names not listed here raise nothing. IsComplete is reported as Completed.
			switch (e.PropertyName)
			{
				case "IsPending":
					RaiseInstallTokenUpdate(InstallTaskProgressReason.UpdateInstallTokenIsPending);
					break;
				case "StatusTitle":
					RaiseInstallTokenUpdate(InstallTaskProgressReason.UpdateInstallTokenStatusTitle);
					break;
				case "StatusMessage":
					RaiseInstallTokenUpdate(InstallTaskProgressReason.UpdateInstallTokenStatusText);
					break;
				case "IsActive":
					RaiseInstallTokenUpdate(InstallTaskProgressReason.UpdateInstallTokenIsActive);
					break;
				case "Progress":
					RaiseInstallTokenUpdate(InstallTaskProgressReason.UpdateInstallTokenProgress);
					break;
				case "IsCancellationRequested":
					RaiseInstallTokenUpdate(InstallTaskProgressReason.UpdateInstallTokenIsCancellationRequested);
					break;
				case "IsComplete":
					RaiseInstallTokenUpdate(InstallTaskProgressReason.Completed);
					break;
			}
		}

		private void RaiseInstallTokenUpdate(InstallTaskProgressReason reason)
		{
			// Each event carries this instance's Guid as a string, a model snapshot of the current
			// token and, when an operation is set, its request.
			MinecraftPubSub.RaiseMinecraftInstanceTaskProgressChanged(this, new MinecraftInstanceTaskProgressChangedEventArgs(reason, Guid.ToString(), this, InstallToken.ToInstallTokenModel(), InstallOperation?.Request));
		}

		private void SetInstallToken(InstallToken value, Boolean clearInstallOperation)
		{
			if (InstallToken != null)
			{
				// Unsubscribing from the old token first stops a replaced token from still raising
				// progress events for this instance.
				InstallToken.PropertyChanged -= InstallTokenOnPropertyChanged;
			}

			// When clearing is asked for and the value is null or differs from the operation's
			// token, the operation is dropped. In every other case an existing operation is given
			// the new value as its token, so both keep pointing at the same token.
			if (clearInstallOperation == true && (value == null || _installOperation?.Token != value))
			{
				_installOperation = null;
			}
			else if (_installOperation != null)
			{
				_installOperation.Token = value;
			}

			base.InstallToken = value;

			// Subscribing only after base.InstallToken is set means the first event raised already
			// reads the new token.
			if (value != null)
			{
				value.PropertyChanged += InstallTokenOnPropertyChanged;
			}
		}

		// public properties
		private Int32 _modpackProjectID;
		public Int32 ModpackProjectID
		{
			get => _modpackProjectID; private set => _modpackProjectID = value;
		}
		private Int32 _modpackFileID;
		public Int32 ModpackFileID
		{
			get => _modpackFileID; private set => _modpackFileID = value;
		}
		public override ProjectFileReleaseType PreferenceReleaseType
		{
			get => base.PreferenceReleaseType;
			protected set => base.PreferenceReleaseType = value;
		}

		public override Boolean PreferenceDeleteOrphanedDependencies => false;

		private Int32 _allocatedMemory;

		public Int32 AllocatedMemory
		{
			get => _allocatedMemory;
			private set => _allocatedMemory = value;
		}

		/// <summary>
		/// Returns null when no manifest is loaded or the manifest has no Minecraft section;
		/// otherwise it returns the manifest's value as stored. GetRecommendedJavaVersion and
		/// GetPatches make the same checks.
		/// </summary>
		public Int32? GetRecommendedRam()
		{
			if (Manifest == null)
			{
				return null;
			}
			if (Manifest.Minecraft == null)
			{
				return null;
			}
			return Manifest.Minecraft.RecommendedRam;
		}

		public Int32? GetRecommendedJavaVersion()
		{
			if (Manifest == null)
			{
				return null;
			}
			if (Manifest.Minecraft == null)
			{
				return null;
			}
			return Manifest.Minecraft.JavaVersion;
		}

		public List<String> GetPatches()
		{
			if (Manifest == null)
			{
				return null;
			}
			if (Manifest.Minecraft == null)
			{
				return null;
			}
			return Manifest.Minecraft.Patches;
		}

		private Boolean _isMemoryOverride;

		public Boolean IsMemoryOverride
		{
			get => _isMemoryOverride;
			private set => _isMemoryOverride = value;
		}

		private MinecraftMemoryAllocatedType? _memoryAllocatedType;

		public MinecraftMemoryAllocatedType? MemoryAllocatedType
		{
			get => _memoryAllocatedType;
			private set => _memoryAllocatedType = value;
		}

		public String[] ModpackOverrides { get; set; }

		public DateTime FileDate
		{
			get => _fileDate;
			private set => _fileDate = value;
		}
		public String CustomAuthor { get; set; }
		public String JavaArgsOverride { get => _javaArgsOverride; set => _javaArgsOverride = value; }
		public Dictionary<String, String> EnvironmentVariablesOverride { get => _environmentVariablesOverride; set => _environmentVariablesOverride = value; }
		public JavaVersionOverride? JavaVersionOverride { get => _javaVersionOverride; private set => _javaVersionOverride = value; }
		public DateTime LastPlayed { get => _lastPlayed; private set => _lastPlayed = value; }
		public Int32 PlayedCount { get => _playedCount; private set => _playedCount = value; }
		public Int64 TimePlayed { get => _timePlayed; private set => _timePlayed = value; }
		/// <summary>
		/// The modpack's own entry, whose ModID equals ModpackProjectID, is left out of the count.
		/// </summary>
		public override Int32 InstalledModsCount => InstalledMods.Where(x => x.ModID != ModpackProjectID).Count();
		public override MinecraftModLoaderVersion BaseModLoader
		{
			get => _baseModLoader;
			protected set
			{
				_baseModLoader = value;
				// Re-parsing on every assignment keeps the cached version JSON matching the
				// current loader, including clearing it when the loader is set to null.
				TryExtractMinecraftVersionJson();
			}
		}
		public MinecraftModpackManifest Manifest
		{
			get => _manifest;
			set => _manifest = value;
		}
		/// <summary>
		/// Same file name that SaveToDisk writes to.
		/// </summary>
		public String InstanceSettingsFile => Path.Combine(InstallPath, "minecraftinstance.json");
		public Boolean IsUnlocked { get; private set; }
		public override String ProfileImagePath { get; protected set; } = null;
		public String GroupId { get; private set; }

		private Boolean _isVanilla;
		public Boolean IsVanilla
		{
			get => _isVanilla;
			set => _isVanilla = value;
		}

		public override InstallSource InstallSource
		{
			get => _installSource;
			set => _installSource = value;
		}
		public override Boolean ApplyGameVersionFilterOnAvailableUpdates => true;
		public Boolean CheckedForUpdatesOnFirstLoad { get; private set; } = false;
		/// <summary>
		/// Falls back to the project's primary author; with no modpack project, Addon gives
		/// Project.Empty rather than null.
		/// </summary>
		public String Author => CustomAuthor ?? Addon.PrimaryAuthorName();
		/// <summary>
		/// Zero or negative project IDs, such as the 0 used by RegisterType's factory, count as
		/// user created.
		/// </summary>
		public Boolean IsUserCreated => ModpackProjectID <= 0;

		public List<MinecraftModLoaderVersion> AdditionalModLoaders { get; set; }

		public DirectoryInfo InstallDirectory
		{
			get
			{
				try
				{
					// Any failure building the DirectoryInfo, such as a null InstallPath, is
					// logged as fatal and yields null. The mods, config and scripts folder
					// properties below behave the same way.
					return new DirectoryInfo(InstallPath);
				}
				catch (Exception e)
				{
					Logger.Fatal(e);
					return null;
				}
			}
		}
		public DirectoryInfo ModsDirectory
		{
			get
			{
				try
				{
					return new DirectoryInfo(Path.Combine(InstallPath, "mods"));
				}
				catch (Exception e)
				{
					Logger.Fatal(e);
					return null;
				}
			}
		}
		public DirectoryInfo ConfigsDirectory
		{
			get
			{
				try
				{
					return new DirectoryInfo(Path.Combine(InstallPath, "config"));
				}
				catch (Exception e)
				{
					Logger.Fatal(e);
					return null;
				}
			}
		}
		public DirectoryInfo ScriptsDirectory
		{
			get
			{
				try
				{
					return new DirectoryInfo(Path.Combine(InstallPath, "scripts"));
				}
				catch (Exception e)
				{
					Logger.Fatal(e);
					return null;
				}
			}
		}
		public AddonInstance InstalledModpack { get => _installedModpack; set => _installedModpack = value; }

		// used to determine where json lives for new profile
		public String ProfileVersion
		{
			get
			{
				// Example: with no loader and GameVersion 1.12.2 this gives 1.12.2. With a loader
				// it uses the id from the loader's version JSON, and uses the loader's Name only
				// when that JSON is missing or has no id.
				if (BaseModLoader == null)
				{
					return GameVersion;
				}
				var profileVersionName = GetLauncherProfileVersionNameForModloader();
				if (string.IsNullOrEmpty(profileVersionName) == false)
				{
					return profileVersionName;
				}
				return BaseModLoader.Name;
			}
		}
		/// <summary>
		/// Resolves under the VersionRoot setting, which is read on each access; for example,
		/// ProfileVersion 1.12.2 gives VersionRoot/1.12.2.
		/// </summary>
		public String ProfileVersionPath => Path.Combine(
			ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings).VersionRoot, ProfileVersion);
		public Boolean IsInheritsExceptionVersion
		{
			get
			{
				if (this.GameVersionNumeric == null)
				{
					return false;
				}

				// Only major 1 with minor 5 qualifies: 1.5 and 1.5.2 are true, while 1.6.4 and
				// 1.15 are false.
				return (this.GameVersionNumeric.Major == 1 && this.GameVersionNumeric.Minor == 5);
			}
		}
		public String InheritedVersionPath
		{
			get
			{
				// GameVersionNumeric is checked first so that short-circuiting keeps
				// IsJarInstallVersion from throwing on an unparsable version. Jar installs, 1.5.x
				// versions, and loaders whose JSON has no InheritsFrom all use the profile's own
				// folder.
				if (GameVersionNumeric == null || IsJarInstallVersion || IsInheritsExceptionVersion)
				{
					return ProfileVersionPath;
				}
				TryExtractMinecraftVersionJson();
				if (_minecraftVersionJson == null)
				{
					return ProfileVersionPath;
				}
				if (_minecraftVersionJson.InheritsFrom.IsNullOrEmpty())
				{
					return ProfileVersionPath;
				}
				else
				{
					return Path.Combine(ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings).VersionRoot, _minecraftVersionJson.InheritsFrom);
				}
			}
		}
		public Version GameVersionNumeric
		{
			get
			{
				// Version.TryParse needs two to four numeric parts, so 1.12.2 parses, while
				// Unknown or a suffixed name such as 1.20.1-pre1 gives null.
				if (!Version.TryParse(GameVersion, out var result))
				{
					return null;
				}
				else
				{
					return result;
				}
			}
		}
		/// <summary>
		/// Example: ProfileVersion 1.12.2 gives VersionRoot/1.12.2/1.12.2.jar; the original jar
		/// path appends .orig, and the .json file sits beside the jar.
		/// </summary>
		public String MinecraftVersionJar => Path.Combine(ProfileVersionPath, ProfileVersion + ".jar");
		public String MinecraftVersionJarOriginal => MinecraftVersionJar + ".orig";
		public String MinecraftVersionJson => Path.Combine(ProfileVersionPath, ProfileVersion + ".json");
		public Boolean UpdateAvailable
		{
			get
			{
				// installedFileId holds UpdateFileID, the candidate file; when it matches
				// ModpackFileID there is nothing newer.
				var installedFileId = UpdateFileID;
				var modpackFileId = ModpackFileID;

				if (installedFileId == modpackFileId)
				{
					return false;
				}

				// A candidate file the repository cannot find counts as an update. A found one
				// counts only when its FileDate is later than the installed file's date.
				var proj = BadServiceLocator.Instance.ProjectRepository.GetAddonFileById(ModpackProjectID, installedFileId, true);
				if (proj == null)
				{
					return true;
				}
				return GetInstalledFileDate() < proj.FileDate;
			}
		}
		public Int32 UpdateFileID
		{
			get
			{
				try
				{
					// No modpack project means no update candidate, so this returns 0. When the
					// project's default file, the installed file ID or the loader is missing, the
					// installed ID is returned, which UpdateAvailable reads as no update.
					if (ModpackProjectID == 0)
					{
						return 0;
					}

					var proj = Addon;
					if (proj == null || proj.DefaultFile() == null || ModpackFileID == 0 || BaseModLoader == null)
					{
						return _modpackFileID;
					}

					// Asks the update service for the newest file matching this game version,
					// release preference and loader type. A null answer falls back to the
					// project's default file.
					var bestFileId = BadServiceLocator.Instance.ModUpdateService.GetLatestModFile(Addon, PreferenceReleaseType, GameVersion,
						false, true, false, null, BaseModLoader.Type);
					if (bestFileId == null)
					{
						bestFileId = proj.DefaultFile();
					}

					if (bestFileId.Id == _modpackFileID)
					{
						return _modpackFileID;
					}

					return bestFileId.Id;
				}
				catch (Exception e)
				{
					// Any failure is logged and treated as no update by returning the installed
					// ID.
					Logger.Error(e, "Error determining latest modpack file version");
					return _modpackFileID;
				}
			}
		}
		public Boolean IsJarInstallVersion
		{
			get
			{
				if (BaseModLoader == null)
				{
					return false;
				}
				if (GameVersionNumeric == null)
				{
					throw new Exception("Invalid Minecraft game version");
				}
				// Version comparison treats missing parts as lower, so 1.5 and 1.5.1 are jar
				// installs and 1.5.2 is not. This is only reached with a loader set, and an
				// unparsable version then throws.
				return GameVersionNumeric <= new Version(1, 5, 1);
			}
		}
		private Project Addon
		{
			get
			{
				// Returns Project.Empty instead of null, both when there is no project and when
				// the project is not found. The repository is queried on every read.
				if (ModpackProjectID == 0)
				{
					return Project.Empty;
				}
				var proj = BadServiceLocator.Instance.ProjectRepository.GetProjectById(ModpackProjectID, true, false);
				if (proj == null)
				{
					return Project.Empty;
				}

				return proj;
			}
		}
		public String GetDefaultAttachmentUrl()
		{
			if (Addon == null || Addon == Project.Empty)
			{
				return null;
			}
			return Addon.DefaultAttachment?.Url ?? Addon.DefaultAttachment?.ThumbnailUrl;
		}

		public override Boolean SupportsAddonSync => false;

		public override CategorySection[] Sections => base.Sections?.Where(section => section.Path != ".")?.ToArray();

		public static void RegisterType()
		{
			// The factory ignores the id and builds an instance with version Unknown, project 0
			// and no file. GameVersionNumeric stays null until real values are assigned.
			BadServiceLocator.Instance.GameInstanceRepository.RegisterGameType(typeof(MinecraftGameInstance), (id, name, path) => new MinecraftGameInstance(name, path, "Unknown", 0, null, null), new[] { (int)GameId.Minecraft });
		}

		public override Boolean DetermineIsValid()
		{
			try
			{
				// A null InstallDirectory throws here and, like any I/O error, ends as false.
				return InstallDirectory.Exists;
			}
			catch (Exception e)
			{
				Logger.Error(e);
				return false;
			}
		}

		public override IEnumerable<Int32> ReservedAddonIds
		{
			get
			{
				// Installed mod IDs, plus the modpack's own project ID when there is one.
				var reservedIds = InstalledMods.Select(a => a.ModID).ToList();
				if (ModpackProjectID > 0)
				{
					reservedIds.Add(ModpackProjectID);
				}
				return reservedIds;
			}
		}

		public override void SaveToDisk()
		{
			// Holding _fileLock across the file write, the base save and the event keeps saves
			// that share the lock from interleaving.
			using (_fileLock.Enter())
			{
				var localDatabaseModel = BadServiceLocator.Instance.ModelMapper.Map<MinecraftGameInstanceLocalDatabaseModel>(this);
				var json = JsonConvert.SerializeObject(localDatabaseModel, Formatting.None);

				// Refusing empty output keeps a failed serialization from overwriting the existing
				// minecraftinstance.json.
				if (json.IsNullOrEmpty())
				{
					throw new Exception("Unable to save instances. Serialized value is null.");
				}

				File.WriteAllText(Path.Combine(InstallDirectory.FullName, "minecraftinstance.json").PatchForLongPathSupport(), json);

				base.SaveToDisk();
				// Listeners hear of the change only after both the local file and the base save
				// have completed.
				BadServiceLocator.Instance.EventBusService.Publish(new ModpackChangedEvent(Guid.ToString()));
			}
		}

		public override Boolean RemoveFromDatabase()
		{
			var eventBusService = BadServiceLocator.Instance.EventBusService;
			// The completion event is published with Successful as its reason before the base
			// removal runs.
			eventBusService.Publish(new DeleteModpackCompletedEvent(Guid.ToString(), ModpackProjectID, null,
				OperationCompletionReason.Successful));
			return base.RemoveFromDatabase();
		}

		public static MinecraftGameInstance DeserializeFromJson(String json)
		{
			// Reverses SaveToDisk: the JSON becomes the local database model, and the model mapper
			// then builds the instance from it.
			var localDatabaseModel = JsonConvert.DeserializeObject<MinecraftGameInstanceLocalDatabaseModel>(json);
			return BadServiceLocator.Instance.ModelMapper.Map<MinecraftGameInstance>(localDatabaseModel);
		}

		public static MinecraftGameInstance DeserializeFromFile(FileInfo file)
		{
			// A missing or locked file yields null rather than an exception. The read itself goes
			// through Retry.Do with a one-second TimeSpan.
			if (!file.Exists || file.IsFileLocked())
			{
				return null;
			}

			String json = null;
			json = Retry.Do(() => File.ReadAllText(file.FullName), TimeSpan.FromSeconds(1),
				"MinecraftGameInstance.DeserializeFromFile -> File.ReadAllText");

			return DeserializeFromJson(json);
		}

		public IEnumerable<ScanResult> GetMatchedScans(IEnumerable<ScanResult> scans)
		{
			// Materialized once so the filter does not rebuild the fingerprint sequence for each
			// scan.
			var installedFingerprints = GetInstalledFingerprints().ToArray();
			return scans.Where(s => installedFingerprints.Contains(s.Fingerprint));
		}

		public void MarkCheckedForUpdatesOnFirstLoad()
		{
			CheckedForUpdatesOnFirstLoad = true;
		}

		private IEnumerable<Int64> GetInstalledFingerprints()
		{
			try
			{
				// Mods without an installed file are logged one by one and then skipped, so
				// matching uses only mods whose file is known. Any exception yields an empty list.
				if (InstalledMods.Any(a => a.InstalledFile == null))
				{
					foreach (var aRef in InstalledMods.Where(a => a.InstalledFile == null))
					{
						Logger.Error("InstalledAddon {0} is missing file reference for {1}".FormatWith(aRef.ModID, aRef.InstalledFileName));
					}

					return InstalledMods.Where(a => a.InstalledFile != null).Select(a => a.InstalledFile.PackageFingerprint);
				}
				else
				{
					return InstalledMods.Select(a => a.InstalledFile.PackageFingerprint);
				}
			}
			catch (Exception e)
			{
				Logger.Error(e);
				return new List<Int64>();
			}
		}

		public static MinecraftGameInstance CreateForModpack(Project project, string name, ProjectFile file, DirectoryInfo installPath, String groupId)
		{
			// Takes the file's first listed game version, which is null when it lists none, and
			// stores the new instance in the database before returning it.
			var newInstance = new MinecraftGameInstance(name, installPath.ToString(), file.GameVersion.FirstOrDefault(), project.Id, file, groupId)
			{
				Name = name,
				FileDate = file.FileDate,
				InstallDate = DateTime.UtcNow,
				PreferenceReleaseType = file.ReleaseType
			};
			newInstance.AddToDatabase();
			return newInstance;
		}

		public DateTime GetInstalledFileDate()
		{
			// DateTime.MinValue means the date is not yet known. The date is then fetched from the
			// repository once and cached; when the file is not found, the current UTC time is
			// stored instead, so UpdateAvailable reports only files dated later.
			if (FileDate != DateTime.MinValue)
			{
				return FileDate;
			}

			var file = BadServiceLocator.Instance.ProjectRepository.GetAddonFileById(Addon.Id, ModpackFileID, true);
			if (file != null)
			{
				FileDate = file.FileDate;
			}
			else
			{
				FileDate = DateTime.UtcNow;
			}
			return FileDate;
		}

		public void SetIsUnlocked(Boolean isUnlocked)
		{
			if (IsUnlocked == isUnlocked)
			{
				return;
			}

			IsUnlocked = isUnlocked;
		}

		public void ChangeModLoader(MinecraftModLoaderVersion minecraftModLoaderVersion)
		{
			// Goes through the BaseModLoader setter, so the cached version JSON is rebuilt for the
			// new loader.
			BaseModLoader = minecraftModLoaderVersion;
		}

		public void ChangeLastPlayed(DateTime lastPlayed)
		{
			LastPlayed = lastPlayed;
		}

		public void ChangePlayedCount(Int32 count)
		{
			PlayedCount = count;
		}

		public void ChangeTimePlayed(Int64 time)
		{
			TimePlayed = time;
		}

		public void ChangeFileDate(DateTime fileDate)
		{
			FileDate = fileDate;
		}

		public void ChangeModpackProjectId(Int32 modpackProjectId)
		{
			ModpackProjectID = modpackProjectId;
		}

		public void ChangeModpackFileId(Int32 modpackFileId)
		{
			ModpackFileID = modpackFileId;
		}

		public void ChangeIsMemoryOverride(Boolean isMemoryOverride)
		{
			if (IsMemoryOverride == isMemoryOverride)
			{
				return;
			}

			IsMemoryOverride = isMemoryOverride;
		}

		public void ChangeMinecraftMemoryAllocatedType(MinecraftMemoryAllocatedType memoryAllocatedType)
		{
			if (MemoryAllocatedType == memoryAllocatedType)
			{
				return;
			}

			MemoryAllocatedType = memoryAllocatedType;
		}

		public void ChangeAllocatedMemory(Int32 allocatedMemory)
		{
			if (AllocatedMemory == allocatedMemory)
			{
				return;
			}

			AllocatedMemory = allocatedMemory;
		}

		public void ChangeJavaArgsOverride(String javaArgsOverride)
		{
			if (JavaArgsOverride == javaArgsOverride)
			{
				return;
			}

			JavaArgsOverride = javaArgsOverride;
		}

		public void ChangeEnvironmentVariablesOverride(Dictionary<string, string> environmentVariablesOverride)
		{
			EnvironmentVariablesOverride = environmentVariablesOverride;
		}

		public void ChangeJavaVersionOverride(JavaVersionOverride? selection)
		{
			if (JavaVersionOverride == selection)
			{
				return;
			}

			JavaVersionOverride = selection;
		}

		public override void ChangeProfileImagePath(String path)
		{
			// The value deleteImage acts as a command, not a path: it clears the image.
			if (path == "deleteImage")
			{
				ProfileImagePath = null;
				return;
			}

			if (ProfileImagePath == path)
			{
				return;
			}

			ProfileImagePath = path;
		}

		public void SetGroupId(String groupId)
		{
			GroupId = groupId;
		}

		public IInstallTask ChangeMinecraftVersion(String minecraftVersionKey, MinecraftModLoaderVersion modLoader)
		{
			// Version and loader are captured before queueing so that a completion with any reason
			// other than Successful can restore them. Restoring the loader also rebuilds the
			// version JSON cache through the setter.
			var prevModLoader = BaseModLoader;
			var prevGameVersion = GameVersion;
			var changeMinecraftVersion = new MinecraftVersionInstallTask(null, this, minecraftVersionKey, modLoader);
			changeMinecraftVersion.Completed += (args) =>
			{
				if (args.Reason != OperationCompletionReason.Successful)
				{
					GameVersion = prevGameVersion;
					BaseModLoader = prevModLoader;
				}
			};
			// Logs the loader name, or minecraftVersionKey when no loader is given.
			Logger.Info("Changing Minecraft version on profile {0} to {1}".FormatWith(Name, modLoader?.Name ?? minecraftVersionKey));
			_installTaskManager.Enqueue(changeMinecraftVersion);
			return changeMinecraftVersion;
		}

		public void ChangePreferenceReleaseType(ProjectFileReleaseType projectFileReleaseType)
		{
			PreferenceReleaseType = projectFileReleaseType;
		}

		public void UpdateFromManifest(MinecraftModpackManifest manifest)
		{
			Manifest = manifest;
			// Manifest.Minecraft must be set; a manifest without it throws after Manifest has
			// already been replaced.
			GameVersion = manifest.Minecraft.Version;
		}

		public override AddonInstance CreateAddonInstance(Int32 addonID, ProjectFile file)
		{
			return new AddonInstance(addonID, file, this);
		}

		public override AddonInstance CreateLocalModInstance(ProjectFile file, String thumbnailUrl, IEnumerable<ModTags> tags, String name,
			String modFolderPath, Guid? modGuid, String author, Boolean isEnabled)
		{
			// A null modGuid is stored as Guid.Empty.
			return new AddonInstance(file, this, thumbnailUrl, tags, modGuid ?? Guid.Empty, modFolderPath, name, author, isEnabled, 6);
		}

		public void ValidateInstalledAddonsDisabledState()
		{
			foreach (var mod in InstalledMods)
			{
				mod.ValidateDisabledState();
			}
		}

		public void WriteManifestFile()
		{
			if (Manifest == null)
			{
				return;
			}

			// Written indented to manifest.json in the install folder, replacing any existing
			// file.
			File.WriteAllText(new FileInfo(Path.Combine(InstallPath, "manifest.json")).FullName, JsonConvert.SerializeObject(Manifest, Formatting.Indented));
		}

		private void TryExtractMinecraftVersionJson()
		{
			// Cleared first, so no loader or a loader without version json leaves nothing parsed.
			_minecraftVersionJson = null;
			// IsVersionJsonSet is true exactly when BaseModLoader is null, so this returns early
			// when there is no loader.
			if (IsVersionJsonSet())
			{
				return;
			}

			if (BaseModLoader.VersionJson == null)
			{
				return;
			}

			ExtractMinecraftVersionJson();
		}

		private Boolean IsVersionJsonSet()
		{
			return BaseModLoader == null;
		}

		private void ExtractMinecraftVersionJson()
		{
			// Called only after TryExtractMinecraftVersionJson has checked both the loader and its
			// VersionJson for null.
			var json = BaseModLoader.VersionJson;
			_minecraftVersionJson = JsonConvert.DeserializeObject<MinecraftVersionJson>(json);
		}

		private String GetLauncherProfileVersionNameForModloader()
		{
			TryExtractMinecraftVersionJson();
			if (_minecraftVersionJson == null)
			{
				return null;
			}
			// ProfileVersion uses this id as the version folder name; null means nothing could be
			// parsed.
			return _minecraftVersionJson.Id;
		}

		private Boolean IsBaseModLoaderType(ModLoaderType type)
		{
			// A null loader makes the comparison false for every type.
			return type == BaseModLoader?.Type;
		}

		#region Folders, crash logs and child installs

		/// <summary>
		/// Creates the folders every instance starts with: resourcepacks and saves, and mods when
		/// a Forge or Fabric loader is set. The install folder itself must already exist.
		/// </summary>
		public void CreateDefaultSubFolders()
		{
			if (!InstallDirectory.Exists)
			{
				throw new Exception("You must first create an install folder before creating the default subfolders.");
			}

			// The name may have been generated and not cleaned yet; it names the install folder.
			Name = FileUtility.CleanFilename(Name);

			// CreateSubdirectory leaves an existing folder as it is, so calling this again does no
			// harm.
			InstallDirectory.CreateSubdirectory("resourcepacks");
			InstallDirectory.CreateSubdirectory("saves");
			if (BaseModLoader?.Type == ModLoaderType.Forge || BaseModLoader?.Type == ModLoaderType.Fabric)
			{
				InstallDirectory.CreateSubdirectory("mods");
			}
		}

		/// <summary>
		/// The client crash reports in the instance's crash-reports folder, or null when there is
		/// no such folder.
		/// </summary>
		public List<FileInfo> GetCrashlogCollection()
		{
			var crashReportDirectory = new DirectoryInfo(Path.Combine(InstallDirectory.FullName, "crash-reports"));
			// Returns null rather than an empty list when the folder is missing; only the folder's
			// top level is searched.
			if (!crashReportDirectory.Exists)
			{
				return null;
			}

			// Matches crash-, then groups of four, two and two digits, an underscore, a run
			// without spaces, and -client.txt. Reports with other endings are left out.
			var crashReportName = new System.Text.RegularExpressions.Regex(@"^crash-\d{4}-\d{2}-\d{2}_\S+-client\.txt$");
			return crashReportDirectory.GetFiles().Where(f => crashReportName.IsMatch(f.Name)).ToList();
		}

		/// <summary>
		/// Deletes the files that no install may leave behind (AddonConstants.AddonBlacklistFiles)
		/// anywhere under the install folder.
		/// </summary>
		public Task RemoveBlacklistedFilesAsync()
		{
			// Runs on the thread pool; a file that fails to delete faults the returned task.
			return Task.Run(() =>
			{
				if (!InstallDirectory.Exists)
				{
					return;
				}

				// Each blacklist entry is used as a search pattern across every subfolder of the
				// install.
				var files = AddonConstants.AddonBlacklistFiles.SelectMany(name => InstallDirectory.GetFiles(name, SearchOption.AllDirectories)).ToList();
				if (files.Count > 0)
				{
					Logger.Info("Removing " + files.Count + " blacklisted files from " + InstallPath);
					files.ForEach(f => f.Delete());
				}
			});
		}

		/// <summary>
		/// Builds, without queueing, the install task of one project file into this instance; the
		/// caller runs it as a child task.
		/// </summary>
		public IInstallTask CreateAddonInstallTask(IInstallTask parentInstallTask, ProjectAdapter project, ProjectFile file, DirectoryInfo installPath,
			bool resetTokenWhenDone = true, int? parentModpackProjectId = null, Domain.Operation.ProgressReportType? progressReportType = null, bool skipIfUpToDate = false,
			InstallSource updateSource = InstallSource.Default, LocalFileSpecification localFilePath = null, bool locked = false)
		{
			// The request is tied to this instance by its Guid, and the factory decides the
			// concrete task type.
			var request = new ProjectVersionInstallRequest(Guid, project, file, installPath, resetTokenWhenDone, parentModpackProjectId,
				reportsStatus: progressReportType, installSource: updateSource, localFileSpecification: localFilePath, isLocked: locked);
			return BadServiceLocator.Instance.InstallTaskFactory.CreateAddOnInstallTask(parentInstallTask, request);
		}

		#endregion
	}
}
