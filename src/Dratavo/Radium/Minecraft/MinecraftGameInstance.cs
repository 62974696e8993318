/*
 * Represents one Minecraft game instance (a modpack install or a user-created profile) and keeps
 * its settings in sync with disk and with listeners. Persisted settings round-trip through JSON:
 * SaveToDisk writes minecraftinstance.json, DeserializeFromFile and DeserializeFromJson read it
 * back, and Copy is a serialize-then-deserialize clone. Most setters raise both PropertyChanged
 * and a MinecraftPubSub instances-changed event, and install-token property changes are forwarded
 * as task-progress events. The version and path properties derive the on-disk layout from
 * GameVersion, BaseModLoader and the loader's parsed version JSON. After a fingerprint scan
 * completes, scans that match no installed addon's fingerprint are turned into the UnknownMods
 * list.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Dratavo.AddonService.DataModels.Client;
using Dratavo.Common;
using Dratavo.Common.Base;
using Dratavo.Common.Extensions;
using Dratavo.Common.Threading;
using Dratavo.Extensions;
using Dratavo.Logging;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Addons.Enumerations;
using Dratavo.Radium.Addons.PackageFormats;
using Dratavo.Radium.Collections;
using Dratavo.Radium.DesktopService.Features.Mods.Events;
using Dratavo.Radium.DesktopService.Features.Mods.Extensions;
using Dratavo.Radium.DesktopService.Features.Mods.Settings.Minecraft;
using Dratavo.Radium.Extensions;
using Dratavo.Radium.Games;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.InstallManagement.Interfaces;
using Dratavo.Radium.Minecraft.DesktopService;
using Dratavo.Radium.Minecraft.DesktopService.Models;
using Dratavo.Radium.Minecraft.InstallTasks;
using Dratavo.Radium.Minecraft.Models;
using Dratavo.Radium.Utilities;
using Dratavo.FenlaLia.Localization;

namespace Dratavo.Radium.Minecraft
{
    /// <summary>
    /// Serialization is opt-in, so only members marked JsonProperty are written to
    /// minecraftinstance.json or carried through Copy; ImageUri, Source, AdditionalModLoaders,
    /// InstallErrors and InstallSource are not.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn), Obfuscation(Exclude = true)]
    public class MinecraftGameInstance : GameInstance<MinecraftGameInstance, MinecraftAddonInstance>, IModpackInstance
    {
        #region Class Members
        static MinecraftGameInstance()
        {
            Logger = new LogCategory("MinecraftGameInstance");
        }

        /// <summary>
        /// Serializes Initialize so the already-initialized check and the ScanComplete subscription
        /// run under one lock.
        /// </summary>
        private readonly SmartLock _initializeLock = new SmartLock("MinecraftGameInstanceInitLock");
        private List<string> _installErrors = new List<string>();
        /// <summary>
        /// Version JSON parsed from BaseModLoader.VersionJson. It is not serialized and is rebuilt
        /// by TryExtractMinecraftVersionJson whenever the loader changes or a version path is
        /// computed.
        /// </summary>
        private MinecraftVersionJson _minecraftVersionJson;
        [JsonProperty(PropertyName = "baseModLoader")]
        private MinecraftModLoaderVersion _baseModLoader;
        [JsonProperty(PropertyName = "isUnlocked")]
        private bool _isUnlocked;
        [JsonProperty(PropertyName = "javaArgsOverride")]
        private string _javaArgsOverride;
        [JsonProperty(PropertyName = "javaDirOverride")]
        private string _javaDirOverride;
        [JsonProperty(PropertyName = "lastPlayed")]
        private DateTime _lastPlayed;
        [JsonProperty(PropertyName = "playedCount")]
        private int _playedCount;

        public const string UnknownModsPropertyName = "UnknownMods";
        /// <summary>
        /// Volatile so that a SaveToDisk call on another thread sees the flag set by a save already
        /// in progress.
        /// </summary>
        private volatile bool _isSaving;

        /// <summary>
        /// The value is built on first access to UnknownMods, not in the constructor. This lets it
        /// read CachedScanResults once they exist.
        /// </summary>
        private readonly Lazy<UnknownModResultCollection> _unknownModResultCollection;

        [JsonProperty(PropertyName = "manifest")]
        private MinecraftModpackManifest _manifest;
        /// <summary>
        /// DateTime.MinValue means the date is not known yet, and the FileDate getter then looks it
        /// up.
        /// </summary>
        [JsonProperty(PropertyName = "fileDate")]
        private DateTime _fileDate;
        [JsonProperty("installedModpack")]
        private MinecraftAddonInstance _installedModpack;
        [JsonProperty(PropertyName = "projectID")]
        private int _modpackProjectID;
        [JsonProperty(PropertyName = "fileID")]
        private int _modpackFileID;
        [JsonProperty(PropertyName = "customAuthor")]
        private string _customAuthor;
        [JsonProperty(PropertyName = "modpackOverrides")]
        private string[] _modpackOverrides;
        [JsonProperty(PropertyName = "isMemoryOverride")]
        private bool _isMemoryOverride;
        [JsonProperty(PropertyName = "allocatedMemory")]
        private int _allocatedMemory;
        [JsonProperty(PropertyName = "profileImagePath")]
        private string _profileImagePath;
        /// <summary>
        /// Not marked JsonProperty, so it is lost on save, reload and Copy.
        /// </summary>
        private InstallSource _installSource;

        /// <summary>
        /// Static shortcut to the shared installed-addon database, used by
        /// UpdateInstalledFileAvailability to refresh and query files.
        /// </summary>
        public static readonly InstalledAddonDatabase MinecraftAddonDatabase = InstalledAddonDatabase.Instance;
        #endregion

        #region Constructors
        /// <summary>
        /// Both constructors must assign the readonly lazy collection, because no other code path
        /// sets it.
        /// </summary>
        private MinecraftGameInstance()
        {
            _unknownModResultCollection = GetLazyUnknownModResultCollection();
        }

        /// <summary>
        /// Passes 432 to the base constructor, the same value RegisterType registers this type
        /// under.
        /// </summary>
        public MinecraftGameInstance(string name, string installPath, string gameVersion, int modpackProjectID, AddonFile modpackAddonFile)
            : base(432, name, installPath)
        {
            // Null or empty versions are rejected here, which is why RegisterType passes the
            // placeholder "Unknown" instead.
            if (gameVersion.IsNullOrEmpty())
            {
                throw new ArgumentNullException(nameof(gameVersion));
            }

            GameVersion = gameVersion;

            _modpackProjectID = modpackProjectID;

            // A null file leaves ModpackFileID at 0 and InstalledModpack unset. This is the case
            // for user-created profiles and registered placeholders.
            if (modpackAddonFile != null)
            {
                ModpackFileID = modpackAddonFile.Id;
                InstalledModpack = new MinecraftAddonInstance(modpackProjectID, modpackAddonFile, this);
            }

            _unknownModResultCollection = GetLazyUnknownModResultCollection();
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Moves the PropertyChanged subscription from the old token to the new one. Progress from
        /// a replaced token then no longer reaches this instance, and a token set twice is not
        /// handled twice.
        /// </summary>
        public override InstallToken InstallToken
        {
            get => base.InstallToken;
            set
            {
                if (InstallToken != null)
                {
                    InstallToken.PropertyChanged -= InstallTokenOnPropertyChanged;
                }
                base.InstallToken = value;
                if (value != null)
                {
                    value.PropertyChanged += InstallTokenOnPropertyChanged;
                }
            }
        }

        /// <summary>
        /// Translates token property names into InstallTaskProgressReason values. Any property not
        /// listed here raises nothing.
        /// </summary>
        private void InstallTokenOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(InstallToken.IsPending):
                    RaiseInstallTokenUpdate(InstallTaskProgressReason.Pending);
                    break;
                case nameof(InstallToken.StatusTitle):
                    RaiseInstallTokenUpdate(InstallTaskProgressReason.StatusTitle);
                    break;
                case nameof(InstallToken.StatusMessage):
                    RaiseInstallTokenUpdate(InstallTaskProgressReason.StatusMessage);
                    break;
                case nameof(InstallToken.IsActive):
                    RaiseInstallTokenUpdate(InstallTaskProgressReason.Active);
                    break;
                case nameof(InstallToken.Progress):
                    RaiseInstallTokenUpdate(InstallTaskProgressReason.Percent);
                    break;
                case nameof(InstallToken.IsCancellationRequested):
                    RaiseInstallTokenUpdate(InstallTaskProgressReason.Canceled);
                    break;
                case nameof(InstallToken.IsComplete):
                    RaiseInstallTokenUpdate(InstallTaskProgressReason.Completed);
                    break;
            }
        }

        /// <summary>
        /// Reads InstallToken at raise time, so the model sent reflects the token currently
        /// attached.
        /// </summary>
        private void RaiseInstallTokenUpdate(InstallTaskProgressReason reason)
        {
            MinecraftPubSub.RaiseMinecraftInstanceTaskProgressChanged(this,
                new MinecraftInstanceTaskProgressChangedEventArgs(
                    reason,
                    this.Guid.ToString(),
                    this.InstallToken.ToInstallTokenModel()));
        }

        // ReSharper disable once InconsistentNaming
        public int ModpackProjectID
        {
            get => _modpackProjectID;
            set
            {
                // Listeners are notified under the name "ProjectID" rather than the property name.
                // IsUserCreated is also notified, because it is true only while this id is 0.
                _modpackProjectID = value;
                OnPropertyChanged("ProjectID");
                OnPropertyChanged(nameof(IsUserCreated));
                MinecraftPubSub.RaiseMinecraftInstancesChanged(this,
                    new MinecraftInstancesChangedEventArgs(
                        MinecraftInstancesChangedReason.UpdatedProperties,
                        this.Guid.ToString()));
            }
        }

        public int ModpackFileID
        {
            get => _modpackFileID;
            set
            {
                // FileDate and UpdateAvailable are re-notified because both depend on which file
                // is installed.
                _modpackFileID = value;
                OnPropertyChanged("FileID");
                OnPropertyChanged(nameof(FileDate));
                OnPropertyChanged(nameof(UpdateAvailable));
                MinecraftPubSub.RaiseMinecraftInstancesChanged(this,
                    new MinecraftInstancesChangedEventArgs(
                        MinecraftInstancesChangedReason.UpdatedProperties,
                        this.Guid.ToString()));
            }
        }

        public override ProjectFileReleaseType PreferenceReleaseType
        {
            get
            {
                return base.PreferenceReleaseType;
            }
            set
            {
                // Only the pub-sub event is raised here; any PropertyChanged notification is left
                // to the base setter.
                base.PreferenceReleaseType = value;

                MinecraftPubSub.RaiseMinecraftInstancesChanged(this,
                    new MinecraftInstancesChangedEventArgs(
                        MinecraftInstancesChangedReason.UpdatedProperties,
                        this.Guid.ToString()));
            }
        }

        public int AllocatedMemory
        {
            get => _allocatedMemory;
            set
            {
                // Publishes only when SetField reports a change, so assigning the same value
                // raises nothing. IsMemoryOverride, IsUnlocked and ProfileImagePath follow the
                // same pattern.
                if (SetField(ref _allocatedMemory, value))
                {
                    MinecraftPubSub.RaiseMinecraftInstancesChanged(this,
                        new MinecraftInstancesChangedEventArgs(
                            MinecraftInstancesChangedReason.UpdatedProperties,
                            this.Guid.ToString()));
                }
            }
        }

        public bool IsMemoryOverride
        {
            get => _isMemoryOverride;
            set
            {
                if (SetField(ref _isMemoryOverride, value))
                {
                    MinecraftPubSub.RaiseMinecraftInstancesChanged(this,
                        new MinecraftInstancesChangedEventArgs(
                            MinecraftInstancesChangedReason.UpdatedProperties,
                            this.Guid.ToString()));
                }
            }
        }

        public string[] ModpackOverrides
        {
            get => _modpackOverrides;
            set => _modpackOverrides = value;
        }

        public DateTime FileDate
        {
            get
            {
                // Fills the date lazily from the addon database and caches it. If the file is
                // unknown, the current UTC time is cached instead. That time then stands as the
                // install's date and affects UpdateAvailable comparisons.
                if (_fileDate == DateTime.MinValue)
                {
                    AddonFile file = AddonDatabase.GetAddonFileById(Addon.Id, ModpackFileID);
                    if (file != null)
                    {
                        _fileDate = file.FileDate;
                    }
                    else
                    {
                        _fileDate = DateTime.UtcNow;
                    }
                }
                return _fileDate;
            }
            set
            {
                // Assigning a value replaces any cached lookup, and UpdateAvailable is re-notified
                // because it compares against this date.
                _fileDate = value;
                OnPropertyChanged(nameof(FileDate));
                OnPropertyChanged(nameof(UpdateAvailable));
                MinecraftPubSub.RaiseMinecraftInstancesChanged(this,
                    new MinecraftInstancesChangedEventArgs(
                        MinecraftInstancesChangedReason.UpdatedProperties,
                        this.Guid.ToString()));
            }
        }

        public string CustomAuthor
        {
            get => _customAuthor;
            set => _customAuthor = value;
        }

        public string JavaArgsOverride
        {
            get => _javaArgsOverride;
            set
            {
                _javaArgsOverride = value;
                OnPropertyChanged(nameof(JavaArgsOverride));
            }
        }

        public string JavaDirOverride
        {
            get => _javaDirOverride;
            set
            {
                _javaDirOverride = value;
                OnPropertyChanged(nameof(JavaDirOverride));
            }
        }

        /// <summary>
        /// RecencyDate is also notified because it is computed from this value.
        /// </summary>
        [MirroredProperty]
        public DateTime LastPlayed
        {
            get => _lastPlayed;
            set
            {
                _lastPlayed = value;
                OnPropertyChanged(nameof(LastPlayed));
                OnPropertyChanged(nameof(RecencyDate));
                MinecraftPubSub.RaiseMinecraftInstancesChanged(this,
                    new MinecraftInstancesChangedEventArgs(
                        MinecraftInstancesChangedReason.UpdatedProperties,
                        nameof(LastPlayed),
                        this.Guid.ToString()));
            }
        }

        [MirroredProperty]
        public int PlayedCount
        {
            get => _playedCount;
            set
            {
                _playedCount = value;
                OnPropertyChanged(nameof(PlayedCount));
                MinecraftPubSub.RaiseMinecraftInstancesChanged(this,
                    new MinecraftInstancesChangedEventArgs(
                        MinecraftInstancesChangedReason.UpdatedProperties,
                        nameof(PlayedCount),
                        this.Guid.ToString()));
            }
        }

        /// <summary>
        /// The setter re-parses the version JSON before raising notifications, so ProfileVersion
        /// and the path properties reflect the new loader. If the loader's JSON is malformed,
        /// deserialization throws after the field is assigned, and no notifications are sent.
        /// </summary>
        public override MinecraftModLoaderVersion BaseModLoader
        {
            get => _baseModLoader;
            set
            {
                _baseModLoader = value;
                TryExtractMinecraftVersionJson();
                OnPropertyChanged(nameof(BaseModLoader));
                OnPropertyChanged(nameof(IsModded));
                MinecraftPubSub.RaiseMinecraftInstancesChanged(this, new MinecraftInstancesChangedEventArgs(MinecraftInstancesChangedReason.UpdatedProperties, nameof(BaseModLoader), this.Guid.ToString()));
            }
        }

        public MinecraftModpackManifest Manifest
        {
            get => _manifest;
            set
            {
                _manifest = value;
                OnPropertyChanged(nameof(Manifest));
            }
        }

        /// <summary>
        /// Same path SaveToDisk writes to.
        /// </summary>
        public string InstanceSettingsFile => Path.Combine(InstallPath, "minecraftinstance.json");

        public bool IsUnlocked
        {
            get => _isUnlocked;
            set
            {
                if (SetField(ref _isUnlocked, value))
                {
                    MinecraftPubSub.RaiseMinecraftInstancesChanged(this, new MinecraftInstancesChangedEventArgs(MinecraftInstancesChangedReason.UpdatedProperties, nameof(IsUnlocked), this.Guid.ToString()));
                }
            }
        }

        /// <summary>
        /// Used by SaveToDisk as a re-entrancy guard; the setter also notifies bound listeners.
        /// </summary>
        public bool IsSaving
        {
            get => _isSaving;
            set
            {
                _isSaving = value;
                OnPropertyChanged(nameof(IsSaving));
            }
        }

        public UnknownModResultCollection UnknownMods
        {
            get
            {
                // The first read runs the lazy factory, which scans CachedScanResults and raises
                // UnknownModResultsChanged.
                return _unknownModResultCollection.Value;
            }
        }

        public override string ProfileImagePath
        {
            get
            {
                return _profileImagePath;
            }
            set
            {
                if (SetField(ref _profileImagePath, value))
                {
                    MinecraftPubSub.RaiseMinecraftInstancesChanged(this, new MinecraftInstancesChangedEventArgs(
                        MinecraftInstancesChangedReason.UpdatedProperties,
                        this.Guid.ToString()));
                }
            }
        }

        public override InstallSource InstallSource
        {
            get => _installSource;
            set => _installSource = value;
        }

        /// <summary>
        /// For user-created profiles Addon is Addon.Empty, so without a CustomAuthor the author
        /// comes from that empty addon.
        /// </summary>
        public string Author => this.CustomAuthor ?? Addon.PrimaryAuthorName();
        public string Summary => Addon.Summary;
        /// <summary>
        /// A project id of 0 marks a profile that was not installed from a modpack.
        /// </summary>
        public bool IsUserCreated => this.ModpackProjectID == 0;
        public string ImageUri { get; set; }
        public string Source { get; set; }
        public List<MinecraftModLoaderVersion> AdditionalModLoaders { get; set; }
        /// <summary>
        /// Returns null when a DirectoryInfo cannot be built from InstallPath, for example a null
        /// path. Callers must check for null before using Exists or FullName.
        /// </summary>
        public DirectoryInfo InstallDirectory
        {
            get
            {
                try
                {
                    return new DirectoryInfo(this.InstallPath);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    return null;
                }
            }
        }

        /// <summary>
        /// Only builds the DirectoryInfo; the folder may not exist. CreateDefaultSubFolders creates
        /// it for Forge and Fabric.
        /// </summary>
        public DirectoryInfo ModsDirectory
        {
            get
            {
                try
                {
                    return new DirectoryInfo(Path.Combine(this.InstallPath, "mods"));
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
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
                    return new DirectoryInfo(Path.Combine(this.InstallPath, "config"));
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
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
                    return new DirectoryInfo(Path.Combine(this.InstallPath, "scripts"));
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    return null;
                }
            }
        }

        /// <summary>
        /// True whenever any base mod loader is set, regardless of its type.
        /// </summary>
        public bool IsModded => this.BaseModLoader != null;
        public List<string> InstallErrors
        {
            get => this._installErrors;
            set
            {
                _installErrors = value;
                OnPropertyChanged(nameof(InstallErrors));
            }
        }

        public override HashSet<int> ReferencedAddonIDs
        {
            get
            {
                // The modpack id is added even when it is 0. ReservedAddonIds, by contrast, skips
                // 0.
                HashSet<int> addonSet = base.ReferencedAddonIDs;
                addonSet.Add(this.ModpackProjectID);

                return addonSet;
            }
        }

        public MinecraftAddonInstance InstalledModpack
        {
            get => _installedModpack;
            // Also notifies Categories, which is read from the installed modpack.
            set => SetField(ref _installedModpack, value, nameof(InstalledModpack), nameof(Categories));
        }

        /// <summary>
        /// Hides the base Addon. It returns the parent addon of the database entry for
        /// ModpackProjectID, or Addon.Empty when the id is 0 or the database has no entry, so it
        /// never returns null here.
        /// </summary>
        public new Addon Addon
        {
            get
            {
                if (this.ModpackProjectID == 0)
                {
                    return Addon.Empty;
                }

                var addon = this.AddonDatabase.GetAddonById(this.ModpackProjectID, true);
                if (addon == null)
                {
                    return Addon.Empty;
                }

                return addon.ParentAddon;
            }
        }

        public string ProfileVersion
        {
            get
            {
                // Example: with no loader and GameVersion "1.12.2" the result is "1.12.2". With a
                // Fabric loader it is the parsed JSON's Id, or GameVersion if no JSON is parsed.
                // With any other loader, or when the Fabric result is empty, it is the loader's
                // Name.
                return BaseModLoader != null
                    ? GetProfileVersionForFabric() is string fabricInstallVersion && !string.IsNullOrEmpty(fabricInstallVersion)
                        ? fabricInstallVersion
                        : BaseModLoader.Name
                    : this.GameVersion;
            }
        }

        /// <summary>
        /// Reads VersionRoot from settings on every call, so a settings change takes effect
        /// immediately. Example: ProfileVersion "1.12.2" gives VersionRoot/1.12.2.
        /// </summary>
        public string ProfileVersionPath => Path.Combine(ElectronSettingsManager.Instance.GetSetting<MinecraftSettings>(s => s.MinecraftSettings, null, false).VersionRoot, ProfileVersion);

        /// <summary>
        /// True for any 1.5.x version (for example 1.5 or 1.5.2) and false when GameVersion does
        /// not parse.
        /// </summary>
        public bool IsInheritsExceptionVersion
        {
            get
            {
                if (GameVersionNumeric is null)
                {
                    return false;
                }

                return 
                    GameVersionNumeric.Major == 1 &&
                    GameVersionNumeric.Minor == 5;
            }
        }

        public string InheritedVersionPath
        {
            get
            {
                // GameVersionNumeric is tested first so that IsJarInstallVersion, which throws on
                // an unparsable version, is never reached with one.
                if (GameVersionNumeric is null || IsJarInstallVersion || IsInheritsExceptionVersion)
                {
                    return ProfileVersionPath;
                }

                // Re-parses the loader's version JSON on every read. When that JSON names an
                // InheritsFrom version, the path points at that parent version's folder under
                // VersionRoot instead of the profile's own.
                TryExtractMinecraftVersionJson();
                if (_minecraftVersionJson is null)
                {
                    return ProfileVersionPath;
                }

                if (_minecraftVersionJson.InheritsFrom.IsNullOrEmpty())
                {
                    return ProfileVersionPath;
                }
                else
                {
                    return Path.Combine(ElectronSettingsManager.Instance.GetSetting<MinecraftSettings>(s => s.MinecraftSettings, null, false).VersionRoot, _minecraftVersionJson.InheritsFrom);
                }
            }
        }

        public Version GameVersionNumeric
        {
            get
            {
                // Version.TryParse needs at least major and minor parts. "1.12.2" parses, while
                // "1", "Unknown" or a non-numeric key yield null.
                if (!Version.TryParse(this.GameVersion, out var version))
                {
                    return null;
                }

                return version;
            }
        }

        /// <summary>
        /// Example: ProfileVersion "1.12.2" gives VersionRoot/1.12.2/1.12.2.jar; the .orig and
        /// .json siblings use the same folder and base name.
        /// </summary>
        public string MinecraftVersionJar => Path.Combine(ProfileVersionPath, $"{ProfileVersion}.jar");
        public string MinecraftVersionJarOriginal => $"{MinecraftVersionJar}.orig";
        public string MinecraftVersionJson => Path.Combine(ProfileVersionPath, $"{ProfileVersion}.json");
        /// <summary>
        /// Returns whichever is later, so an instance that has never been played ranks by its
        /// install date.
        /// </summary>
        public DateTime RecencyDate => this.LastPlayed > this.InstallDate ? this.LastPlayed : this.InstallDate;
        public IEnumerable<Category> Categories => this.InstalledModpack == null ? new Category[0] : this.InstalledModpack.Categories;
        public bool UpdateAvailable
        {
            get
            {
                // Example: installed file 150 and UpdateFileID 200. File 200 is looked up; if the
                // database lacks it, an update is reported. Otherwise an update is reported only
                // if this install's FileDate is earlier than file 200's date.
                int latestFileID = UpdateFileID;
                int currentFileID = ModpackFileID;
                if (latestFileID == currentFileID)
                {
                    return false;
                }

                AddonFile currentInstalledFile = AddonDatabase.GetAddonFileById(ModpackProjectID, latestFileID);
                if (currentInstalledFile == null)
                {
                    return true;
                }

                return this.FileDate < currentInstalledFile.FileDate;
            }
        }
        public int UpdateFileID
        {
            get
            {
                try
                {
                    // Returns 0 for user-created profiles. Returns the current file id when there
                    // is nothing to compare against: no default file, no installed file id, or no
                    // loader type to filter by.
                    if (ModpackProjectID == 0)
                    {
                        return 0;
                    }

                    Addon addon = this.Addon;
                    if (addon == null || addon.DefaultFile() == null || ModpackFileID == 0 || BaseModLoader == null)
                    {
                        return _modpackFileID;
                    }

                    // Picks the newest file matching the preferred release type, this game version
                    // and the base loader type, and falls back to the addon's default file when
                    // none matches. Any exception is logged and yields the current file id, which
                    // UpdateAvailable reads as no update.
                    AddonFile latestAvailableFile = this.Addon.GetLatestFile(
                        this.PreferenceReleaseType,
                        this.GameVersion,
                        includeAlternate: false,
                        includeUnavailable: true,
                        modLoader: this.BaseModLoader.Type);

                    if (latestAvailableFile == null)
                    {
                        latestAvailableFile = this.Addon.DefaultFile();
                    }

                    if (latestAvailableFile.Id == _modpackFileID)
                    {
                        return _modpackFileID;
                    }

                    return latestAvailableFile.Id;
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Error determining latest modpack file version");
                    return _modpackFileID;
                }
            }
        }

        public bool IsJarInstallVersion
        {
            get
            {
                // Without a loader this is false, even for old versions. With a loader, an
                // unparsable version throws. Example: "1.5" counts as below 1.5.1 because its
                // missing build part sorts lower, so it is true; "1.5.2" is false.
                if (BaseModLoader is null)
                {
                    return false;
                }

                if (GameVersionNumeric is null)
                {
                    throw new Exception("Invalid Minecraft game version");
                }

                return GameVersionNumeric <= new Version(1, 5, 1);
            }
        }

        protected override bool SupportsAddonSync => false;
        #endregion

        #region Public Methods
        /// <summary>
        /// Returns false both when the instance was already initialized and when base
        /// initialization fails. ScanComplete is hooked before the base call so that scans started
        /// during initialization reach OnScanComplete.
        /// </summary>
        public override bool Initialize(bool updateRemoteCache = false)
        {
            using (this._initializeLock.Enter())
            {
                if (_isInitialized)
                {
                    return false;
                }

                this.ScanComplete += OnScanComplete;

                updateRemoteCache = false;

                if (!base.Initialize(updateRemoteCache))
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// The factory ignores the id it is given and builds a placeholder with game version
        /// "Unknown", no modpack project and no file.
        /// </summary>
        public static void RegisterType()
        {
            GameInstanceDatabase.Instance.RegisterGameType(typeof(MinecraftGameInstance),
                (id, name, path) => new MinecraftGameInstance(name, path, "Unknown", 0, null),
                432);
        }

        /// <summary>
        /// A null InstallDirectory or a failing Exists call ends in the catch and counts as
        /// invalid.
        /// </summary>
        public override bool DetermineIsValid()
        {
            try
            {
                return InstallDirectory.Exists;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Installed addon ids plus the modpack project id, which is added only when it is
        /// positive.
        /// </summary>
        public override IEnumerable<int> ReservedAddonIds
        {
            get
            {
                List<int> addonIds = this.InstalledAddons.Select(a => a.ID).ToList();
                if (this.ModpackProjectID > 0)
                {
                    addonIds.Add(this.ModpackProjectID);
                }

                return addonIds;
            }
        }

        /// <summary>
        /// A call made while a save is in progress returns immediately without writing. Otherwise
        /// this writes compact JSON to InstallSettingsFile, runs the base save and then publishes
        /// the change. The finally block clears IsSaving even when serialization or the write
        /// throws.
        /// </summary>
        public override void SaveToDisk()
        {
            if (this.IsSaving)
            {
                return;
            }

            try
            {
                this.IsSaving = true;

                string serializedJson = JsonConvert.SerializeObject(this, Formatting.None);
                if (serializedJson.IsNullOrEmpty())
                {
                    throw new Exception("Unable to save instances. Serialized value is null.");
                }

                File.WriteAllText(
                    Path.Combine(this.InstallPath, "minecraftinstance.json"),
                    serializedJson);

                base.SaveToDisk();
                
                MinecraftPubSub.RaiseMinecraftInstancesChanged(
                    this,
                    new MinecraftInstancesChangedEventArgs(
                        MinecraftInstancesChangedReason.AddedToDatabase,
                        this.Guid.ToString()));
            }
            finally
            {
                this.IsSaving = false;
            }
        }

        /// <summary>
        /// Publishes before the base call, so listeners hear about the instance before the database
        /// holds it.
        /// </summary>
        public override void AddToDatabase()
        {
            MinecraftPubSub.RaiseMinecraftInstancesChanged(
                this,
                new MinecraftInstancesChangedEventArgs(
                    MinecraftInstancesChangedReason.AddedToDatabase,
                    this.Guid.ToString()));

            base.AddToDatabase();
        }

        /// <summary>
        /// The event is raised before removal and whatever the base call returns.
        /// </summary>
        public override bool RemoveFromDatabase()
        {
            MinecraftPubSub.RaiseMinecraftInstancesChanged(
                this,
                new MinecraftInstancesChangedEventArgs(
                    MinecraftInstancesChangedReason.RemovedFromDatabase,
                    this.Guid.ToString()));

            return base.RemoveFromDatabase();
        }

        public string SerializeToJson()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        /// <summary>
        /// Returns whatever JsonConvert produces for the text, including null for the JSON literal
        /// null.
        /// </summary>
        public static MinecraftGameInstance DeserializeFromJson(string json)
        {
            return JsonConvert.DeserializeObject<MinecraftGameInstance>(json);
        }

        /// <summary>
        /// Returns null without reading if the file is missing or locked. Otherwise the read is
        /// passed to Retry.Do with a one-second interval and a retry count of 3, and the text is
        /// then deserialized.
        /// </summary>
        public static MinecraftGameInstance DeserializeFromFile(FileInfo file)
        {
            if (!file.Exists || file.IsFileLocked())
            {
                return null;
            }

            return DeserializeFromJson(
                Retry.Do(() =>
                {
                    return File.ReadAllText(file.FullName);
                },
                TimeSpan.FromSeconds(1), "MinecraftGameInstance.DeserializeFromFile -> File.ReadAllText", retryCount: 3));
        }

        /// <summary>
        /// A deep copy made through indented JSON. Only opt-in serialized members survive, so
        /// settings such as ImageUri and InstallSource are not copied.
        /// </summary>
        public MinecraftGameInstance Copy()
        {
            return MinecraftGameInstance.DeserializeFromJson(this.SerializeToJson());
        }
        #endregion
        #region Unknown Mod Results
        
        /// <summary>
        /// Takes a snapshot of the cached scan values and replaces UnknownMods in place with Clear
        /// then AddRange, so existing references to the collection stay valid. A null cache leaves
        /// the list untouched. Failures are logged and not rethrown.
        /// </summary>
        private void OnScanComplete(object sender, CEventArgs<int> cEventArgs)
        {
            Logger.Info($"Processing fingerprint results for '{Name}'");
            ConcurrentDictionary<string, ScanResult> scans = this.CachedScanResults;
            if (scans == null)
            {
                return;
            }

            try
            {
                var newUnknowns = GetUnknownMods(scans.Values.ToArray()).ToArray();
                this.UnknownMods.Clear();
                this.UnknownMods.AddRange(newUnknowns);
                MinecraftPubSub.RaiseMinecraftInstancesChanged(
                    this,
                    new MinecraftInstancesChangedEventArgs(
                        MinecraftInstancesChangedReason.UnknownModResultsChanged,
                        this.Guid.ToString()));
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error processing unknown mod results");
            }
        }

        /// <summary>
        /// The factory catches its own failures and returns an empty collection, so UnknownMods
        /// always yields a usable collection. A null scan cache is treated as no scans.
        /// </summary>
        private Lazy<UnknownModResultCollection> GetLazyUnknownModResultCollection()
        {
            Logger.Info($"Initializing unknown mod results for '{Name}'");
            return new Lazy<UnknownModResultCollection>(() => {
                try
                {
                    ScanResult[] scans = this.CachedScanResults != null ? this.CachedScanResults.Values.ToArray() : new ScanResult[0];
                    var results = new UnknownModResultCollection(GetUnknownMods(scans));
                    MinecraftPubSub.RaiseMinecraftInstancesChanged(
                        this,
                        new MinecraftInstancesChangedEventArgs(
                            MinecraftInstancesChangedReason.UnknownModResultsChanged,
                            this.Guid.ToString()));
                    return results;
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Error initializing unknown mod result collection");
                    return new UnknownModResultCollection(new List<UnknownModResult>());
                }
            });
        }

        /// <summary>
        /// Pipeline: unmatched scans, then mod-section archives, then each paired with its
        /// CategorySection. Scans whose section or section directory is missing are dropped. A null
        /// scans array throws on ToArray and is caught, logging the null message and returning an
        /// empty list.
        /// </summary>
        public IEnumerable<UnknownModResult> GetUnknownMods(ScanResult[] scans)
        {
            try
            {
                return GetUnknownModScans(scans.ToArray()).Select(s => new
                {
                    section = GetSection(s.SectionID),
                    scan = s
                })
                    .Where(o => o.section != null && o.section.Directory != null && o.scan != null)
                    .Select(o => new UnknownModResult()
                    {
                        Parent = this,
                        ScanResult = o.scan,
                        InstallPath = o.section.Directory.FullName
                    });
            }
            catch (Exception ex)
            {
                Logger.Error(ex, scans == null
                    ? "Null scan collection passed to GetUnknownMods()!"
                    : "Error processing unknown mod results");
                return new List<UnknownModResult>();
            }
        }

        /// <summary>
        /// Returns null when sections are not loaded or none has the id. GetUnknownMods then drops
        /// that scan.
        /// </summary>
        private CategorySection GetSection(int sectionID)
        {
            if (this.Sections == null)
            {
                return null;
            }

            return this.Sections.FirstOrDefault(s => s.Id == sectionID);
        }

        /// <summary>
        /// A scan is matched when its fingerprint equals the package fingerprint of any installed
        /// addon's file.
        /// </summary>
        public IEnumerable<ScanResult> GetMatchedScans(IEnumerable<ScanResult> scans)
        {
            List<Int64> installedFingerprints = this.GetInstalledFingerprints().ToList();
            return scans.Where(s => installedFingerprints.Contains(s.Fingerprint));
        }

        private IEnumerable<Int64> GetInstalledFingerprints()
        {
            try
            {
                // Addons without an installed file are logged once each and left out, so their
                // missing file cannot raise a null reference on PackageFingerprint.
                if (this.InstalledAddons.Any(a => a.InstalledFile is null))
                {
                    foreach (var localAddonFile in this.InstalledAddons.Where(a => a.InstalledFile is null))
                    {
                        Logger.Error($"InstalledAddon {localAddonFile.ID} is missing file reference for {localAddonFile.InstalledFileName}");
                    }

                    return this.InstalledAddons.Where(a => a.InstalledFile != null).Select(a => a.InstalledFile.PackageFingerprint);
                }

                return this.InstalledAddons.Select(a => a.InstalledFile.PackageFingerprint);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return new List<Int64>();
            }
        }

        private IEnumerable<ScanResult> GetUnmatchedScans(ScanResult[] scans)
        {
            // Enumerable.Except is a set difference, so duplicate scans also collapse to a single
            // entry.
            return scans.Except(this.GetMatchedScans(scans));
        }

        /// <summary>
        /// Keeps only non-null scans in the Minecraft mod section whose folder name ends in .jar,
        /// .zip or .disabled, so disabled mods are listed too.
        /// </summary>
        private IEnumerable<ScanResult> GetUnknownModScans(ScanResult[] scans)
        {
            return
                GetUnmatchedScans(scans)
                .Where(s => s != null)
                .Where(s => s.SectionID == MCConstants.MinecraftModSectionID)
                .Where(s => s.Foldername != null && s.Foldername.EndsWithAny(".jar", ".zip", ".disabled"));
        }
        #endregion

        #region Modpack Management
        public void CreateDefaultSubFolders()
        {
            try
            {
                // Requires the install folder to exist already. Errors are logged and rethrown for
                // the caller to handle.
                if (!this.InstallDirectory.Exists)
                {
                    throw new Exception("You must first create an install folder before creating the default subfolders.");
                }

                // Name may have been auto-generated and not cleaned up yet.
                // Clean it just before we start using it for an install folder.
                this.Name = this.Name.CleanFilename();

                this.InstallDirectory.CreateSubdirectory("resourcepacks");
                this.InstallDirectory.CreateSubdirectory("saves");

                // Only Forge and Fabric profiles get a mods folder; vanilla profiles and other
                // loaders do not.
                if (new ModLoaderType[] { ModLoaderType.Forge, ModLoaderType.Fabric }.Any(type =>
                    type == BaseModLoader?.Type))
                {
                    this.InstallDirectory.CreateSubdirectory("mods");
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Takes the first game version listed on the file. The object initializer runs after the
        /// constructor, so FileDate here overrides the lazy lookup. AddToDatabase then registers
        /// the instance and publishes it.
        /// </summary>
        public static MinecraftGameInstance CreateForModpack(BaseAddon addon, string name, AddonFile file, DirectoryInfo installPath)
        {
            var minecraftGameInstance = new MinecraftGameInstance(
                name,
                installPath.ToString(),
                file.GameVersion.FirstOrDefault(),
                addon.ID,
                file)
            {
                Name = name,
                FileDate = file.FileDate,
                InstallDate = DateTime.UtcNow,
                PreferenceReleaseType = file.ReleaseType
            };

            minecraftGameInstance.AddToDatabase();
            return minecraftGameInstance;
        }

        /// <summary>
        /// Returns null when the cleaned name is empty. Otherwise the name is trimmed and joined to
        /// InstanceRoot, and the result always ends with a directory separator. Example: name "Sky"
        /// gives root/Sky/, or whatever free variant NextAvailableFolderName returns.
        /// </summary>
        public static string GetNewInstanceInstallPath(string instanceName, string installDirName = null)
        {
            var folderName = (installDirName ?? instanceName).CleanFilename();

            if (folderName.IsNullOrEmpty())
            {
                return null;
            }

            folderName = folderName.Trim();
            var installPath = FolderUtility
                .NextAvailableFolderName(Path.Combine(ElectronSettingsManager.Instance.GetSetting<MinecraftSettings>(s => s.MinecraftSettings, null, false).InstanceRoot, folderName));
            var lastChar = Path.DirectorySeparatorChar.ToString();
            if (!installPath.EndsWith(lastChar))
            {
                installPath += lastChar;
            }

            return installPath;
        }

        /// <summary>
        /// Remembers the current version and loader. If the queued task finishes with any reason
        /// other than Completed, both are restored. The method returns right after enqueueing,
        /// before the task has run.
        /// </summary>
        public IInstallTask ChangeMinecraftVersion(string minecraftVersionKey, MinecraftModLoaderVersion modLoader)
        {
            MinecraftModLoaderVersion prevModLoader = this.BaseModLoader;
            string prevGameVersion = this.GameVersion;
            var minecraftInstallTask =
                new MinecraftVersionInstallTask(null, this, minecraftVersionKey, modLoader);
            minecraftInstallTask.Completed += (args) =>
            {
                if (args.Reason != InstallTaskCompletionReason.Completed)
                {
                    this.GameVersion = prevGameVersion;
                    this.BaseModLoader = prevModLoader;
                }
            };
            Logger.Info($"Changing Minecraft version on profile {Name} to {modLoader.Name}");
            GameInstance.InstallTaskManager.Enqueue(minecraftInstallTask);
            return minecraftInstallTask;
        }

        /// <summary>
        /// Returns null for the index named "None" and when the loader database has no matching
        /// loader; in both cases no task is queued.
        /// </summary>
        public IInstallTask ChangeMinecraftVersion(string minecraftVersionKey, Dratavo.Domain.Minecraft.ModLoader.MinecraftModLoaderIndex index)
        {
            MinecraftModLoaderVersion modLoader = null;

            if (index.Name == "None")
            {
                return null;
            }
            else
            {
                modLoader = ModLoaderDatabase.Instance.GetModLoader(index);
                if (modLoader != null)
                {
                    return this.ChangeMinecraftVersion(minecraftVersionKey, modLoader);
                }
            }

            return null;
        }

        /// <summary>
        /// Only the manifest and game version are taken here; the loader is not changed.
        /// </summary>
        public void UpdateFromManifest(MinecraftModpackManifest manifest)
        {
            this.Manifest = manifest;
            this.GameVersion = manifest.Minecraft.Version;
        }

        /// <summary>
        /// Removes the entry from both the visible list and the scan cache. The cache key is the
        /// file name of the result's path, so the same file does not come back on the next
        /// OnScanComplete unless a new scan adds it.
        /// </summary>
        public void RemoveUnknownModResult(UnknownModResult unknownModResult)
        {
            try
            {
                this.UnknownMods.Remove(unknownModResult);
                this.CachedScanResults.Remove(Path.GetFileName(unknownModResult.FullPath));
                MinecraftPubSub.RaiseMinecraftInstancesChanged(
                    this,
                    new MinecraftInstancesChangedEventArgs(
                        MinecraftInstancesChangedReason.UnknownModResultsChanged,
                        this.Guid.ToString()));
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error removing unknown mod result from collection.");
            }
        }

        /// <summary>
        /// Looks up the first result whose FriendlyName matches, deletes its file if it still
        /// exists, then drops it from the lists. When nothing matches, nothing happens, and errors
        /// are logged rather than thrown.
        /// </summary>
        public void DeleteUnknownModResult(string name)
        {
            try
            {
                UnknownModResult unknown = this.UnknownMods.FirstOrDefault(u => u.FriendlyName == name);
                if (unknown == null)
                {
                    return;
                }

                if (File.Exists(unknown.FullPath))
                {
                    File.Delete(unknown.FullPath);
                }

                this.RemoveUnknownModResult(unknown);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error deleting mod file on filesystem.");
            }
        }

        /// <summary>
        /// Passing 0 returns every user-created profile.
        /// </summary>
        public static IEnumerable<MinecraftGameInstance> GetAllForModpack(int modpackProjectID)
        {
            return GameInstance<MinecraftGameInstance, MinecraftAddonInstance>.GetAllInstances()
                .Where(p => p.ModpackProjectID == modpackProjectID);
        }

        public override MinecraftAddonInstance CreateAddonInstance(int addonID, AddonFile file)
        {
            return new MinecraftAddonInstance(addonID, file, this);
        }

        public string GetLogInfo()
        {
            return $"'{this.Name}', version: {this.GameVersion}";
        }

        public void ValidateInstalledAddonsDisabledState()
        {
            foreach (MinecraftAddonInstance localAddon in this.InstalledAddons)
            {
                localAddon.ValidateDisabledState();
            }
        }

        /// <summary>
        /// Does nothing when no manifest is set. Otherwise it overwrites manifest.json in the
        /// install folder with indented JSON.
        /// </summary>
        public void WriteManifestFile()
        {
            if (this.Manifest == null)
            {
                return;
            }

            FileInfo manifestJsonFile = new FileInfo(Path.Combine(InstallPath, "manifest.json"));
            File.WriteAllText(manifestJsonFile.FullName, JsonConvert.SerializeObject(this.Manifest, Formatting.Indented));
        }

        public void UpdateInstalledFileAvailability()
        {
            // The cache is refreshed first so the lookups below see current availability.
            MinecraftAddonDatabase.UpdateCache(this.InstalledAddonIDs.ToList(), true);

            foreach (MinecraftAddonInstance installedAddon in this.InstalledAddons)
            {
                if (installedAddon.InstalledFile == null)
                {
                    Logger.Warn($"InstalledAddon {installedAddon.ParentAddon.GetDebugInfo()} has null InstalledFile");
                    continue;
                }

                AddonFile addonFile = MinecraftAddonDatabase.GetAddonFileById(installedAddon.ID, installedAddon.InstalledFile.Id);
                // Files are only ever marked unavailable here, never back to available. Installed
                // addons with a null file are skipped with a warning.
                if (addonFile == null || !addonFile.IsAvailable)
                {
                    Logger.Warn($"InstalledFile: {installedAddon.InstalledFile.GetDebugInfo()} for InstalledAddon {installedAddon.ParentAddon.GetDebugInfo()} {(addonFile == null ? "was not found" : "is marked unavailable")}");
                    installedAddon.InstalledFile.IsAvailable = false;
                }
            }
        }

        public string GetLatestCrashlogFile()
        {
            DirectoryInfo crashReportDirectory = new DirectoryInfo(Path.Combine(this.InstallDirectory.FullName, "crash-reports"));
            if (!crashReportDirectory.Exists)
            {
                return null;
            }

            // Matches names of the form "crash-", a hyphenated date of four, two and two digits,
            // an underscore, a run without whitespace, and "-client.txt".
            Regex regEx = new Regex(@"^crash-\d{4}-\d{2}-\d{2}_\S+-client\.txt$");
            // The newest match by creation time wins. Only the file name is returned, not the full
            // path, and null means no folder or no match.
            var file = crashReportDirectory.GetFiles()
                .Where(f => regEx.IsMatch(f.Name))
                .OrderByDescending(f => f.CreationTime)
                .FirstOrDefault();
            return file?.Name;
        }

        public List<FileInfo> GetCrashlogCollection()
        {
            DirectoryInfo crashReportDirectory = new DirectoryInfo(Path.Combine(this.InstallDirectory.FullName, "crash-reports"));
            // Returns null when the folder is missing but an empty list when it has no matching
            // files. The list is in the order GetFiles returns it.
            if (!crashReportDirectory.Exists)
            {
                return null;
            }

            Regex regEx = new Regex(@"^crash-\d{4}-\d{2}-\d{2}_\S+-client\.txt$");
            var fileList = crashReportDirectory.GetFiles()
                .Where(f => regEx.IsMatch(f.Name));
            return fileList.ToList();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Parses the base mod loader's version JSON into _minecraftVersionJson. Any previously
        /// parsed JSON is cleared first, so a null loader or one without version JSON leaves
        /// nothing cached.
        /// </summary>
        private void TryExtractMinecraftVersionJson()
        {
            _minecraftVersionJson = null;
            if (IsVersionJsonSet())
            {
                return;
            }

            if (this.BaseModLoader.VersionJson == null)
            {
                return;
            }

            // Malformed JSON makes DeserializeObject throw out of this method with the field still
            // null.
            ExtractMinecraftVersionJson();
        }

        /// <summary>
        /// True when there is no base mod loader; TryExtractMinecraftVersionJson uses this to stop
        /// before reading the loader.
        /// </summary>
        private bool IsVersionJsonSet()
        {
            return this.BaseModLoader is null;
        }
        private void ExtractMinecraftVersionJson()
        {
            string json = this.BaseModLoader.VersionJson;
            _minecraftVersionJson = JsonConvert.DeserializeObject<MinecraftVersionJson>(json);
        }

        /// <summary>
        /// Fetches the modified profile version from Fabric
        /// </summary>
        /// <returns>
        /// Returns null if the install version is not Fabric.
        /// Returns the GameVersion if the Fabric install version is not found.
        /// Returns Id from the MinecraftVersionJson if the Fabric install version is found.
        /// </returns>
        private string GetProfileVersionForFabric()
        {
            if (BaseModLoader.Type != ModLoaderType.Fabric)
            {
                return null;
            }

            // Parses the loader's JSON again on every call, so each ProfileVersion read on a
            // Fabric profile deserializes it anew.
            this.TryExtractMinecraftVersionJson();
            if (_minecraftVersionJson == null)
            {
                return this.GameVersion;
            }

            return _minecraftVersionJson.Id;
        }
        #endregion
    }
}
