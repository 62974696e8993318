/*
 * Keeps a registry of game installations and the addons tracked in each, saved as a JSON array in
 * one file per concrete subclass under the app data folder. Static members load, save and query
 * instances through the shared GameInstanceDatabase under a static file lock, and saving is
 * refused until a load has completed. Each instance rebuilds lazy dictionaries, addons by ID and
 * scan results by folder name, from its deserialized arrays in Init, and PrepareForSerialization
 * copies them back before a save. A background scan worker fingerprints folders and sends the
 * fingerprints to the addon service. It then reconciles exact, partial, repository and fuzzy
 * matches into the addon dictionary and saves only when something changed. Installs, updates and
 * uninstalls run through a static install task manager with optional sync transactions, and change
 * notifications can be batched per thread.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using Dratavo.AddonService.DataModels.Client;
using Dratavo.Common;
using Dratavo.Common.Base;
using Dratavo.Common.Extensions;
using Dratavo.Common.IO;
using Dratavo.Common.Threading;
using Dratavo.Extensions;
using Dratavo.Logging;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Addons.Enumerations;
using Dratavo.Radium.Addons.Interfaces;
using Dratavo.Radium.Addons.PackageFormats;
using Dratavo.Radium.Addons.ServiceClient;
using Dratavo.Radium.AddonSync;
using Dratavo.Radium.DependencyManagement;
using Dratavo.Radium.DesktopService.Features.Mods.Events;
using Dratavo.Radium.Extensions;
using Dratavo.Radium.Fingerprinting;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Utilities;
using Dratavo.ServiceClients;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CategorySectionExtension=Dratavo.Radium.Extensions.CategorySectionExtension;
using ConcurrentDictionaryExtensions=Dratavo.Radium.Extensions.ConcurrentDictionaryExtensions;

namespace Dratavo.Radium.Games
{
  /// <summary>
  /// Base for a concrete game instance type TSelf that tracks addons of type TAddon. Serialization
  /// is opt-in, so only fields marked JsonProperty reach the saved file. The scan worker, sections,
  /// install token, permission flag and initialized flag are rebuilt at run time. Static fields
  /// exist once per closed generic type, so each TSelf has its own file path, logger, file lock and
  /// install task manager.
  /// </summary>
  [JsonObject(MemberSerialization.OptIn)]
  [Obfuscation(Exclude = true)]
  public abstract class GameInstance<TSelf, TAddon> : BaseModel, IGameInstance
    where TSelf : GameInstance<TSelf, TAddon>
    where TAddon : AddonInstance, IAddonInstance
  {
    /// <summary>
    /// Pending batched notifications keyed by managed thread ID. An entry exists for a thread only
    /// between StartChanges and EndChanges on that thread, and while it exists
    /// RaiseGameInstanceChanged adds to it instead of notifying the database.
    /// </summary>
    private ConcurrentDictionary<int, GameInstanceChangesInfo> _notificationsAggregation =
      new ConcurrentDictionary<int, GameInstanceChangesInfo>();
    /// <summary>
    /// Returned through PropertyMap together with OneToMany mode. The entry pairs IsActive, a
    /// property of the registered install token, with IsInstalling, which is computed from that
    /// token.
    /// </summary>
    protected static readonly Dictionary<string, string[]> _propertyMap = new Dictionary<string, string[]>
    {
      { "IsActive", new[] { "IsInstalling" } }
    };
    /// <summary>
    /// UTC time of the last re-check in UpdatePreviouslyMatched. MinValue means it has never run,
    /// so the first scan of a fresh instance always performs the re-check.
    /// </summary>
    [JsonProperty("lastPreviousMatchUpdate")]
    protected DateTime _lastPreviousMatchUpdate = DateTime.MinValue;
    /// <summary>
    /// Set from DateTime.Now, which is local time, at the end of DoWork and again in
    /// DoScanComplete. The match timestamp above uses UTC instead.
    /// </summary>
    [JsonProperty("lastRefreshAttempt")]
    protected DateTime _lastRefreshAttempt = DateTime.MinValue;
    /// <summary>
    /// The same suffix appears as a literal in ProcessMissingInstalls, where a drop-in file renamed
    /// with it still counts as present.
    /// </summary>
    public const string kDisabledFileMask = ".disabled";
    /// <summary>
    /// Set once in the static constructor to DataPath/GameInstances/&lt;TSelf name&gt;.json. If
    /// building the path throws, it stays null, and every later file access fails inside the
    /// callers' catch blocks.
    /// </summary>
    protected static readonly string _fullFilePath;
    protected static LogCategory Logger;
    /// <summary>
    /// Created with the type and started in the static constructor. Its RunningCount and QueueCount
    /// are shared by every instance of this closed type, so the status text of one instance shows
    /// tasks queued by others.
    /// </summary>
    private static readonly InstallTaskManager _installTaskManager = new InstallTaskManager(new InstallTaskManagerConfig(2, 1));
    /// <summary>
    /// Serialises access to the instances file. LoadInstancesFromDisk holds it while deserializing,
    /// and SaveInstancesToDisk holds it for the whole save, entering it twice in a nested way.
    /// </summary>
    protected static readonly SmartLock _fileLock = new SmartLock("GameInstanceFileLock", -1);
    private const bool kDefaultPreferenceDeleteSavedVariables = false;
    [JsonProperty("isEnabled")]
    protected bool _isEnabled = true;
    /// <summary>
    /// The nullable preferences can be null when saved data holds an explicit null. Their getters
    /// replace null with the default and store that default back.
    /// </summary>
    [JsonProperty("preferenceQuickDeleteLibraries")]
    protected bool? _preferenceQuickDeleteLibraries = true;
    [JsonProperty("preferenceDeleteSavedVariables")]
    protected bool? _preferenceDeleteSavedVariables = false;
    [JsonProperty("preferenceProcessFileCommands")]
    protected bool? _preferenceProcessFileCommands = true;
    [JsonProperty("preferenceReleaseType")]
    protected ProjectFileReleaseType _preferenceReleaseType = ProjectFileReleaseType.Release;
    /// <summary>
    /// The initializer gives every new object a profile. Initialize later rebinds its
    /// GameInstanceGuid to this instance's Guid when addon sync is supported.
    /// </summary>
    [JsonProperty("syncProfile")]
    protected CSyncProfile _syncProfile = new CSyncProfile();
    [JsonProperty("preferenceShowAddOnInfo")]
    protected bool _preferenceShowAddOnInfo = true;
    /// <summary>
    /// Live scan results keyed by folder name. Init builds this lazily from _cachedScans,
    /// PrepareForSerialization copies it back, and PostProcessMatches empties it at the end of each
    /// scan.
    /// </summary>
    private Lazy<ConcurrentDictionary<string, ScanResult>> _cachedScansByPath;
    private const bool kForceAddonsUpdateForScanning = false;
    /// <summary>
    /// Read and written through InstallToken, whose setter moves the change-handler registration
    /// from the old token to the new one.
    /// </summary>
    private InstallToken _installToken;
    /// <summary>
    /// Live addon store keyed by addon ID. ResetInstalledAddonsByID rebuilds it from
    /// _installedAddons, and it is null only before the first Init call.
    /// </summary>
    protected Lazy<ConcurrentDictionary<int, TAddon>> _installedAddonsByID;
    /// <summary>
    /// Optional callback supplied through SetInstalledAddonsFunc and called by
    /// GetAdditionalInstalledAddons.
    /// </summary>
    protected Func<int[]> _getInstalledAddons;
    /// <summary>
    /// Created lazily by UninstallWriteLock with SaveToDisk as its action.
    /// </summary>
    private ConcurrentActionLock _uninstallWriteLock;
    [JsonProperty("guid")]
    protected Guid _guid;
    [JsonProperty("gameTypeID")]
    protected int _gameTypeID;
    [JsonProperty("installPath")]
    protected string _installPath;
    [JsonProperty("name")]
    protected string _name;
    /// <summary>
    /// Serialized snapshot of the scan results. It is read only when the lazy dictionary is first
    /// built, and written only in PrepareForSerialization.
    /// </summary>
    [JsonProperty("cachedScans")]
    protected ScanResult[] _cachedScans;
    [JsonProperty("isValid")]
    protected bool _isValid;
    [JsonProperty("isPinned")]
    protected bool _isPinned;
    [JsonProperty("gameVersion")]
    protected string _gameVersion;
    [JsonProperty("gameVersionFlavor")]
    protected string _gameVersionFlavor;
    /// <summary>
    /// New objects start with the current UTC time. A loaded instance gets the saved value instead,
    /// when the file has one.
    /// </summary>
    [JsonProperty("installDate")]
    protected DateTime _installDate = DateTime.UtcNow;
    [JsonProperty("preferenceAlternateFile")]
    protected bool _preferenceAlternateFile;
    [JsonProperty("preferenceAutoInstallUpdates")]
    protected bool _preferenceAutoInstallUpdates;
    /// <summary>
    /// Serialized snapshot only. Once Init has run, every change goes to InstalledAddonsByID, so
    /// this array can be stale until PrepareForSerialization copies the dictionary back.
    /// </summary>
    [JsonProperty("installedAddons")]
    protected TAddon[] _installedAddons;
    [JsonProperty("isMigrated")]
    protected bool _isMigrated;
    [JsonProperty("preferenceUploadProfile")]
    protected bool _preferenceUploadProfile;
    [JsonProperty("wasNameManuallyChanged")]
    protected bool _wasNameManuallyChanged;
    /// <summary>
    /// Set only at the end of Initialize. Until then UpdatAddonStatus does nothing, and a change of
    /// InstallPath does not start an update check.
    /// </summary>
    protected bool _isInitialized;
    protected bool _hasSufficientPermissions;
    /// <summary>
    /// Created with its handlers on first access to ScanWorker. Shutdown reads the field directly,
    /// so it does nothing when no scan was ever started.
    /// </summary>
    protected BackgroundWorker _scanWorker;
    /// <summary>
    /// When false, RaiseGameInstanceChanged neither notifies the database nor adds to a batch.
    /// </summary>
    private bool _raisesLagunaEvents = true;
    protected FingerprintManager _fingerprintManager;
    protected GameInstanceConversionData _conversionData;
    protected int _outOfDateCount;
    protected bool _isInstalling;
    protected bool _isScanning;
    /// <summary>
    /// A value of -1 and the value 0 have special meanings in GetDefaultStatusText.
    /// </summary>
    protected int _displayedAddonsCount;
    protected string _statusText;
    protected int _statusProgress;
    /// <summary>
    /// Per-instance copies of the game's category sections, each bound to this install path. Null
    /// until InitializeSections runs.
    /// </summary>
    protected CategorySection[] _sections;
    public bool IsDefaultInstance { get; set; }
    /// <summary>
    /// Returns the single database held by AddonDatabaseManager, so every instance reads and
    /// updates the same addon cache.
    /// </summary>
    public InstalledAddonDatabase AddonDatabase
    {
      get
      {
        return AddonDatabaseManager.Instance.GetDatabase();
      }
    }
    /// <summary>
    /// The protected setter raises a change notification. The value is assigned when a scan
    /// finishes its work and again when its completion is reported.
    /// </summary>
    public DateTime LastRefreshAttempt
    {
      get
      {
        return this._lastRefreshAttempt;
      }
      protected set
      {
        this.SetField<DateTime>(ref this._lastRefreshAttempt, value, "LastRefreshAttempt");
      }
    }
    /// <summary>
    /// The base class always returns null and ignores assignments. Subclasses can override both
    /// accessors.
    /// </summary>
    public virtual MinecraftModLoaderVersion BaseModLoader
    {
      get
      {
        return (MinecraftModLoaderVersion) null;
      }
      set
      {
      }
    }

    /// <summary>
    /// Raised with a null sender after a load finishes. It is also raised when no file exists, but
    /// not when the load throws.
    /// </summary>
    public static event EventHandler InstancesLoaded;

    /// <summary>
    /// Raised with a null sender after a successful write, while the file lock is still held.
    /// </summary>
    public static event EventHandler InstancesSaved;

    /// <summary>
    /// Gate for SaveInstancesToDisk. LoadInstancesFromDisk sets it when the file is missing or once
    /// the loaded instances are registered.
    /// </summary>
    public static bool HasLoadedInstances { get; protected set; }

    /// <summary>
    /// The argument carries OutOfDateCount at the time the scan completes.
    /// </summary>
    public event EventHandler<CEventArgs<int>> ScanComplete;

    public event EventHandler ScanStarted;

    public event EventHandler<ProgressChangedEventArgs> ScanProgress;

    /// <summary>
    /// Raised only by ProcessInstalledAddon(AddonInstance). The overload that takes an ID and a
    /// file raises only AddonLoaded, and only for a new ID.
    /// </summary>
    public event EventHandler<CEventArgs<AddonInstance>> AddonInstalled;

    /// <summary>
    /// The sender is the removed addon, not this instance. Recursive dependency uninstalls pass
    /// shouldReport false, so only the top-level addon raises this.
    /// </summary>
    public event EventHandler<CEventArgs<int>> AddonUninstalled;

    /// <summary>
    /// Raised by UpsertAddOn only when the ID was not tracked before. Replacing an existing entry
    /// does not raise it.
    /// </summary>
    public event EventHandler<CEventArgs<AddonInstance>> AddonLoaded;

    public static InstallTaskManager InstallTaskManager
    {
      get
      {
        return GameInstance<TSelf, TAddon>._installTaskManager;
      }
    }

    InstallTaskManager IGameInstance.InstallTaskManager
    {
      get
      {
        return GameInstance<TSelf, TAddon>._installTaskManager;
      }
    }

    /// <summary>
    /// Explicit interface form of CreateAddonInstance. It upcasts the typed result so that
    /// non-generic callers can create addons.
    /// </summary>
    AddonInstance IGameInstance.CreateAddonInstance(int addonID, AddonFile file)
    {
      return (AddonInstance) this.CreateAddonInstance(addonID, file);
    }

    /// <summary>
    /// Anonymous object with the instance name and install path, attached to log entries. It
    /// returns null only if reading those properties throws.
    /// </summary>
    public virtual object LogData
    {
      get
      {
        try
        {
          return new
          {
            GameInstanceName = this.Name,
            GameInstallPath = this.InstallPath
          };
        }
        catch (Exception ex)
        {
          GameInstance<TSelf, TAddon>.Logger.Error(ex, (string) null, (object) null);
        }
        return (object) null;
      }
    }

    /// <summary>
    /// Reads the file on every call instead of the in-memory database, so it reflects the last save
    /// and not unsaved additions. A missing file, unreadable JSON or a throwing predicate all give
    /// false.
    /// </summary>
    public static bool HasInstances(Func<TSelf, bool> predicate = null)
    {
      try
      {
        if (!File.Exists(GameInstance<TSelf, TAddon>._fullFilePath))
          return false;
        TSelf[] source = GameInstance<TSelf, TAddon>.DeserializeInstances();
        return predicate == null ? ((IEnumerable<TSelf>) source).Any<TSelf>() : ((IEnumerable<TSelf>) source).Where<TSelf>(predicate).Any<TSelf>();
      }
      catch (Exception ex)
      {
        GameInstance<TSelf, TAddon>.Logger.Error(ex, "HasInstances failed", (object) null);
        return false;
      }
    }

    /// <summary>
    /// A call with no arguments binds to this overload rather than the optional-parameter one. Its
    /// result is the same as passing no predicate.
    /// </summary>
    public static bool HasInstances()
    {
      try
      {
        if (!File.Exists(GameInstance<TSelf, TAddon>._fullFilePath))
          return false;
        return ((IEnumerable<TSelf>) GameInstance<TSelf, TAddon>.DeserializeInstances()).Any<TSelf>();
      }
      catch (Exception ex)
      {
        GameInstance<TSelf, TAddon>.Logger.Error(ex, "HasInstances failed", (object) null);
        return false;
      }
    }

    /// <summary>
    /// Returns null when no instance has that Guid or when the registered instance is of another
    /// game instance type.
    /// </summary>
    public static TSelf GetByID(Guid guid)
    {
      return GameInstanceDatabase.Instance.GetByGuid(guid) as TSelf;
    }

    /// <summary>
    /// Registers the instance first and raises AddedToDatabase afterwards, so listeners can already
    /// find it in the database.
    /// </summary>
    public static void Add(TSelf instance)
    {
      GameInstanceDatabase.Instance.AddGameInstance((IGameInstance) instance, true);
      instance.RaiseGameInstanceChanged(GameInstancesChangedReason.AddedToDatabase, (string) null);
    }

    public static bool RemoveByID(Guid guid)
    {
      return GameInstanceDatabase.Instance.RemoveGameInstance(guid, true);
    }

    public static bool Replace(Guid guid, TSelf instance)
    {
      return GameInstanceDatabase.Instance.ReplaceGameInstance(guid, (IGameInstance) instance);
    }

    /// <summary>
    /// The RemovedFromDatabase event is raised before the removal, while the instance can still be
    /// looked up. Nothing is saved here.
    /// </summary>
    public virtual bool RemoveFromDatabase()
    {
      this.RaiseGameInstanceChanged(GameInstancesChangedReason.RemovedFromDatabase, (string) null);
      return GameInstance<TSelf, TAddon>.RemoveByID(this.Guid);
    }

    /// <summary>
    /// Converts this to TSelf before calling the static Add.
    /// </summary>
    public virtual void AddToDatabase()
    {
      GameInstance<TSelf, TAddon>.Add((object) this as TSelf);
    }

    public CSyncProfile SyncProfile
    {
      get
      {
        return this._syncProfile;
      }
      set
      {
        this._syncProfile = value;
      }
    }

    public bool IsPinned
    {
      get
      {
        return this._isPinned;
      }
      set
      {
        this.SetField<bool>(ref this._isPinned, value, "IsPinned");
      }
    }

    /// <summary>
    /// Built on first read. Because InitializeSections always assigns an array, even an empty one,
    /// the build happens once unless InstallPath changes.
    /// </summary>
    public CategorySection[] Sections
    {
      get
      {
        if (this._sections == null)
          this.InitializeSections();
        return this._sections;
      }
    }

    public bool IsMigrated
    {
      get
      {
        return this._isMigrated;
      }
      set
      {
        this.SetField<bool>(ref this._isMigrated, value, "IsMigrated");
      }
    }

    public bool PreferenceShowAddOnInfo
    {
      get
      {
        return this._preferenceShowAddOnInfo;
      }
      set
      {
        this.SetField<bool>(ref this._preferenceShowAddOnInfo, value, "PreferenceShowAddOnInfo");
      }
    }

    /// <summary>
    /// The latest file of every tracked addon is refreshed on the caller's thread, and only when
    /// the value actually changed.
    /// </summary>
    public bool PreferenceAlternateFile
    {
      get
      {
        return this._preferenceAlternateFile;
      }
      set
      {
        if (!this.SetField<bool>(ref this._preferenceAlternateFile, value, "PreferenceAlternateFile"))
          return;
        foreach (TAddon addon in (IEnumerable<TAddon>) this.InstalledAddonsByID.Values)
          ((AddonInstance) addon).RefreshLatestFile();
      }
    }

    /// <summary>
    /// Unlike PreferenceAlternateFile, the refresh after a change runs in the background through
    /// TaskEx.TryRun, so the setter returns before the latest files are updated.
    /// </summary>
    public virtual ProjectFileReleaseType PreferenceReleaseType
    {
      get
      {
        return this._preferenceReleaseType;
      }
      set
      {
        if (!this.SetField<ProjectFileReleaseType>(ref this._preferenceReleaseType, value, "PreferenceReleaseType"))
          return;
        TaskEx.TryRun((Action) (() =>
        {
          IEnumerator<TAddon> enumerator = this.InstalledAddonsByID.Values.GetEnumerator();
          try
          {
            while (enumerator.MoveNext())
              ((AddonInstance) enumerator.Current).RefreshLatestFile();
          }
          finally
          {
            if (enumerator != null)
              enumerator.Dispose();
          }
        }), (string) null, (object) null);
      }
    }

    public bool PreferenceQuickDeleteLibraries
    {
      get
      {
        if (!this._preferenceQuickDeleteLibraries.HasValue)
          this._preferenceQuickDeleteLibraries = new bool?(true);
        // A missing value in older saved data defaults to true and is stored back on first read.
        return this._preferenceQuickDeleteLibraries.Value;
      }
      set
      {
        this.SetField<bool?>(ref this._preferenceQuickDeleteLibraries, new bool?(value), "PreferenceQuickDeleteLibraries");
      }
    }

    /// <summary>
    /// A null value falls back to true and is stored back, as with PreferenceQuickDeleteLibraries.
    /// </summary>
    public bool PreferenceProcessFileCommands
    {
      get
      {
        if (!this._preferenceProcessFileCommands.HasValue)
          this._preferenceProcessFileCommands = new bool?(true);
        return this._preferenceProcessFileCommands.Value;
      }
      set
      {
        this.SetField<bool?>(ref this._preferenceProcessFileCommands, new bool?(value), "PreferenceProcessFileCommands");
      }
    }

    /// <summary>
    /// A null value falls back to false, which matches kDefaultPreferenceDeleteSavedVariables.
    /// </summary>
    public bool PreferenceDeleteSavedVariables
    {
      get
      {
        if (!this._preferenceDeleteSavedVariables.HasValue)
          this._preferenceDeleteSavedVariables = new bool?(false);
        return this._preferenceDeleteSavedVariables.Value;
      }
      set
      {
        this.SetField<bool?>(ref this._preferenceDeleteSavedVariables, new bool?(value), "PreferenceDeleteSavedVariables");
      }
    }

    public bool PreferenceAutoInstallUpdates
    {
      get
      {
        return this._preferenceAutoInstallUpdates;
      }
      set
      {
        this.SetField<bool>(ref this._preferenceAutoInstallUpdates, value, "PreferenceAutoInstallUpdates");
      }
    }

    /// <summary>
    /// The completion handle is created together with the worker in the signalled state, so waiting
    /// on it before any scan returns at once. ScanWorkerComplete stays null until this getter first
    /// runs.
    /// </summary>
    public BackgroundWorker ScanWorker
    {
      get
      {
        if (this._scanWorker == null)
        {
          this.ScanWorkerComplete = new EventWaitHandle(true, EventResetMode.ManualReset);
          this._scanWorker = new BackgroundWorker();
          this._scanWorker.WorkerSupportsCancellation = true;
          this._scanWorker.WorkerReportsProgress = true;
          this._scanWorker.DoWork += new DoWorkEventHandler(this.ScanWorker_DoWork);
          this._scanWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.ScanWorker_Completed);
          this._scanWorker.ProgressChanged += new ProgressChangedEventHandler(this.ScanWorker_ProgressChanged);
        }
        return this._scanWorker;
      }
    }

    public EventWaitHandle ScanWorkerComplete { get; private set; }

    /// <summary>
    /// One FingerprintManager per instance, created on first use and bound to this instance.
    /// </summary>
    protected FingerprintManager Scanner
    {
      get
      {
        if (this._fingerprintManager == null)
          this._fingerprintManager = new FingerprintManager(this);
        return this._fingerprintManager;
      }
    }

    /// <summary>
    /// Both IsValid and InvalidStatusText are notified, and the database event is raised only when
    /// the value changes.
    /// </summary>
    public bool IsValid
    {
      get
      {
        return this._isValid;
      }
      set
      {
        if (!this.SetField<bool>(ref this._isValid, value, "IsValid", "InvalidStatusText"))
          return;
        this.RaiseGameInstanceChanged(GameInstancesChangedReason.IsValidChanged, (string) null);
      }
    }

    /// <summary>
    /// Created on first read. PerformMigrations writes IsFlavorConverted into it after a load.
    /// </summary>
    public GameInstanceConversionData ConversionData
    {
      get
      {
        if (this._conversionData == null)
          this._conversionData = new GameInstanceConversionData();
        return this._conversionData;
      }
    }


    /// <summary>
    /// Auto-updates are skipped while this is false, as UpdateAll shows. A change also notifies
    /// InvalidStatusText and raises IsEnabledChanged.
    /// </summary>
    public bool IsEnabled
    {
      get
      {
        return this._isEnabled;
      }
      set
      {
        if (!this.SetField<bool>(ref this._isEnabled, value, "IsEnabled", "InvalidStatusText"))
          return;
        this.RaiseGameInstanceChanged(GameInstancesChangedReason.IsEnabledChanged, (string) null);
      }
    }

    /// <summary>
    /// Unlike the SetField-based properties, this notifies on every assignment, including one with
    /// the same value.
    /// </summary>
    public string GameVersion
    {
      get
      {
        return this._gameVersion;
      }
      set
      {
        this._gameVersion = value;
        this.OnPropertyChanged("GameVersion");
      }
    }

    /// <summary>
    /// Depends only on IsValid. The text names a missing path, whatever DetermineIsValid actually
    /// checked.
    /// </summary>
    public string InvalidStatusText
    {
      get
      {
        if (!this.IsValid)
          return "The installation path specified could not be found.";
        return (string) null;
      }
    }

    /// <summary>
    /// Recomputed on every read by scanning all tracked addons. Nothing caches it, so views learn
    /// of changes through RefreshOutOfDate.
    /// </summary>
    public int OutOfDateCount
    {
      get
      {
        // Ignored addons do not count toward the update total, even when an update is available.
        return Enumerable.ToList<TAddon>(Enumerable.Where<TAddon>((IEnumerable<TAddon>)this.InstalledAddonsByID.Values, (Func<TAddon, bool>)(p => p.HasUpdate && !p.Ignored))).Count<TAddon>();
      }
    }

    public virtual InstallToken InstallToken
    {
      get
      {
        return this._installToken;
      }
      set
      {
        // Assigning the current token again returns early, so its change handler is not
        // unregistered and registered again.
        if (this._installToken == value)
          return;
        this.UnregisterProperyChanged((INotifyPropertyChanged) this._installToken);
        // IsInstalling and IsBusy are derived from the token, so they are notified together with
        // it.
        this.SetField<InstallToken>(ref this._installToken, value, "InstallToken", "IsInstalling", "IsBusy");
        this.RegisterProperyChanged((INotifyPropertyChanged) this._installToken, new bool?());
      }
    }

    public bool IsInstalling
    {
      get
      {
        if (this.InstallToken != null)
          return this.InstallToken.IsActive;
        return false;
      }
    }

    /// <summary>
    /// True while an install task is active or a scan is running. IsScanning notifies IsBusy, and
    /// so does the InstallToken setter.
    /// </summary>
    public bool IsBusy
    {
      get
      {
        if (!this.IsInstalling)
          return this.IsScanning;
        return true;
      }
    }

    /// <summary>
    /// Uses the same filter as OutOfDateCount and returns a new list on each read.
    /// </summary>
    public List<TAddon> OutOfDateAddons
    {
      get
      {
        return Enumerable.ToList<TAddon>(Enumerable.Where<TAddon>((IEnumerable<TAddon>)this.InstalledAddonsByID.Values, (Func<TAddon, bool>)(p => p.HasUpdate && !p.Ignored)));
      }
    }

    /// <summary>
    /// A change notifies IsScanning, StatusText, IsRefreshAddonsAllowed and IsBusy, because each of
    /// them reads this flag.
    /// </summary>
    public bool IsScanning
    {
      get
      {
        return this._isScanning;
      }
      set
      {
        if (!this.SetField<bool>(ref this._isScanning, value, "IsScanning", "StatusText", "IsRefreshAddonsAllowed", "IsBusy"))
          return;
        this.RaiseGameInstanceChanged(GameInstancesChangedReason.ScanningChanged, (string) null);
      }
    }

    /// <summary>
    /// True when at least one addon has an update and is not ignored.
    /// </summary>
    public bool IsUpdateAllAddonsAllowed
    {
      get
      {
        return this.OutOfDateCount > 0;
      }
    }

    /// <summary>
    /// Refreshing is allowed only when neither a scan nor an install is running.
    /// </summary>
    public bool IsRefreshAddonsAllowed
    {
      get
      {
        if (!this.IsScanning)
          return !this.IsInstalling;
        return false;
      }
    }

    /// <summary>
    /// The only change notification raised is for StatusText, which is the text this count feeds.
    /// </summary>
    public int DisplayedAddonsCount
    {
      get
      {
        return this._displayedAddonsCount;
      }
      set
      {
        this.SetField<int>(ref this._displayedAddonsCount, value, "StatusText");
      }
    }

    /// <summary>
    /// A null value means the default summary is shown. DoScanComplete sets the text back to null
    /// to return to it.
    /// </summary>
    public string StatusText
    {
      get
      {
        if (this._statusText == null)
          return this.GetDefaultStatusText();
        return this._statusText;
      }
      set
      {
        this.SetField<string>(ref this._statusText, value, "StatusText");
      }
    }

    public int StatusProgress
    {
      get
      {
        return this._statusProgress;
      }
      set
      {
        this.SetField<int>(ref this._statusProgress, value, "StatusProgress");
      }
    }

    /// <summary>
    /// A plain setter with no notification. Game and LauncherPath read this value on every call.
    /// </summary>
    public int GameTypeID
    {
      get
      {
        return this._gameTypeID;
      }
      set
      {
        this._gameTypeID = value;
      }
    }

    /// <summary>
    /// Looked up in GameDatabase on every read, so callers that read it often repeat the lookup.
    /// </summary>
    public Game Game
    {
      get
      {
        return GameDatabase.Instance.GetByKey(this.GameTypeID);
      }
    }

    /// <summary>
    /// The setter does not rewrite the meta file in the install folder. Only WriteGuidToDisk does
    /// that.
    /// </summary>
    public Guid Guid
    {
      get
      {
        return this._guid;
      }
      set
      {
        this._guid = value;
      }
    }

    public string InstallPath
    {
      get
      {
        return this._installPath;
      }
      set
      {
        // Assigning an equal path does nothing. A new path is normalised, revalidated, re-binds
        // the sections and addons, and triggers an update check once initialized.
        if (!(this._installPath != value))
          return;
        // The stored path is normalised, so the inequality check above compares the incoming value
        // with the normalised stored one. An unnormalised form of the same path therefore passes
        // that check and runs the steps below again.
        this._installPath = FileUtility.GetNormalizedPath(value, true);
        // Revalidation happens only while the instance is marked invalid. A valid instance keeps
        // IsValid true here, whatever the new path holds.
        if (!this.IsValid)
          this.IsValid = this.DetermineIsValid();
        this.InitializeSections();
        // InstalledAddons leaves out addons without an installed file, so those keep their
        // previous GameInstance reference.
        foreach (TAddon installedAddon in this.InstalledAddons)
          installedAddon.GameInstance = (IGameInstance) this;
        this.OnPropertyChanged("InstallPath");
        // Before Initialize completes, a path change only updates state and starts no scan.
        if (!this.IsInitialized)
          return;
        this.CheckForUpdates(false);
      }
    }

    /// <summary>
    /// RecencyDate is notified with InstallDate because it depends on the install date.
    /// </summary>
    public DateTime InstallDate
    {
      get
      {
        return this._installDate;
      }
      set
      {
        this.SetField<DateTime>(ref this._installDate, value, "InstallDate", "RecencyDate");
      }
    }

    public string Name
    {
      get
      {
        return this._name;
      }
      set
      {
        this.SetField<string>(ref this._name, value, "Name");
      }
    }

    public bool WasNameManuallyChanged
    {
      get
      {
        return this._wasNameManuallyChanged;
      }
      set
      {
        this.SetField<bool>(ref this._wasNameManuallyChanged, value, "WasNameManuallyChanged");
      }
    }

    /// <summary>
    /// Returns 0 before Init has created the lazy dictionary. Reading it after Init builds the
    /// dictionary if that has not happened yet.
    /// </summary>
    public int InstalledAddonCount
    {
      get
      {
        if (this._installedAddonsByID == null || this._installedAddonsByID.Value == null)
          return 0;
        return this.InstalledAddonsByID.Count;
      }
    }

    /// <summary>
    /// Unlike OutOfDateCount, this includes ignored addons. It also counts only addons with an
    /// installed file.
    /// </summary>
    public int UpdatesAvailableCount
    {
      get
      {
        TAddon[] installedAddons = this.InstalledAddons;
        if (installedAddons == null)
          return 0;
        return ((IEnumerable<TAddon>) installedAddons).Count<TAddon>((Func<TAddon, bool>) (addon => addon.HasUpdate));
      }
    }

    /// <summary>
    /// Returns null before Init. After Init the first read builds the dictionary from
    /// _installedAddons.
    /// </summary>
    public ConcurrentDictionary<int, TAddon> InstalledAddonsByID
    {
      get
      {
        ConcurrentDictionary<int, TAddon> concurrentDictionary;
        if (this._installedAddonsByID == null)
        {
          concurrentDictionary = (ConcurrentDictionary<int, TAddon>) null;
        }
        else
        {
          ConcurrentDictionary<int, TAddon> addonsByIdCache = this._installedAddonsByID.Value;
          concurrentDictionary = addonsByIdCache != null ? addonsByIdCache : (ConcurrentDictionary<int, TAddon>) null;
        }
        return concurrentDictionary;
      }
    }

    /// <summary>
    /// Reads the lazy value without a null check, so it can only be used after Init has run.
    /// </summary>
    public IEnumerable<int> InstalledAddonIDs
    {
      get
      {
        return (IEnumerable<int>) this._installedAddonsByID.Value.Keys;
      }
    }

    /// <summary>
    /// Unlike the public InstalledAddons, this includes addons whose InstalledFile is null.
    /// </summary>
    AddonInstance[] IGameInstance.InstalledAddons
    {
      get
      {
        AddonInstance[] addonInstanceArray;
        if (this._installedAddonsByID.Value == null)
        {
          addonInstanceArray = new TAddon[0];
        }
        else
        {
          ConcurrentDictionary<int, TAddon> concurrentDictionary = this._installedAddonsByID.Value;
          addonInstanceArray = concurrentDictionary != null ? Enumerable.ToArray<TAddon>((IEnumerable<TAddon>)concurrentDictionary.Values) : (AddonInstance[]) null;
        }
        return addonInstanceArray;
      }
    }

    public TAddon[] InstalledAddons
    {
      get
      {
        if (this._installedAddonsByID.Value == null)
          return new TAddon[0];
        // Addons without an installed file are left out here, but they remain in
        // InstalledAddonsByID.
        return ((IEnumerable<TAddon>) this._installedAddonsByID.Value.Values).Where<TAddon>((Func<TAddon, bool>) (a => a.InstalledFile != null)).ToArray<TAddon>();
      }
    }

    /// <summary>
    /// The first read builds the dictionary from _cachedScans. Init must have run first, because
    /// the Lazy is created there.
    /// </summary>
    protected ConcurrentDictionary<string, ScanResult> CachedScanResults
    {
      get
      {
        return this._cachedScansByPath.Value;
      }
    }

    public bool RaisesLagunaEvents
    {
      get
      {
        return this._raisesLagunaEvents;
      }
      set
      {
        this._raisesLagunaEvents = value;
      }
    }

    public bool IsInitialized
    {
      get
      {
        return this._isInitialized;
      }
    }

    /// <summary>
    /// The private setter raises HasSufficientPermissionsChanged only when the value changes.
    /// InitializePermissionsCheck is the only writer.
    /// </summary>
    public bool HasSufficientPermissions
    {
      get
      {
        return this._hasSufficientPermissions;
      }
      private set
      {
        if (!this.SetField<bool>(ref this._hasSufficientPermissions, value, "HasSufficientPermissions"))
          return;
        this.RaiseGameInstanceChanged(GameInstancesChangedReason.HasSufficientPermissionsChanged, (string) null);
      }
    }

    /// <summary>
    /// IDs of tracked addons that have an installed file. A new set is built on every read.
    /// </summary>
    public virtual HashSet<int> ReferencedAddonIDs
    {
      get
      {
        return new HashSet<int>(Enumerable.Select<TAddon, int>((IEnumerable<TAddon>)this.InstalledAddons, (Func<TAddon, int>)(p => p.ID)));
      }
    }

    public abstract void RegisterType();

    /// <summary>
    /// Called by Initialize and by the InstallPath setter to decide whether the install is usable.
    /// </summary>
    public abstract bool DetermineIsValid();

    public abstract IEnumerable<int> ReservedAddonIds { get; }

    /// <summary>
    /// Builds the typed addon object that ProcessInstalledAddon stores in the dictionary.
    /// </summary>
    public abstract TAddon CreateAddonInstance(int addonID, AddonFile file);

    /// <summary>
    /// Gates creation of the sync profile and every sync transaction saved by scans, installs,
    /// updates and uninstalls.
    /// </summary>
    protected abstract bool SupportsAddonSync { get; }

    public string LauncherPath
    {
      get
      {
        // A launcher entry wins. Otherwise the first existing executable is used, then the first
        // existing stub, and finally the first platform file even if it is missing.
        IEnumerable<GameFile> source = this.Game.PlatformFiles();
        if (source == null)
          return (string) null;
        GameFile gameFile1 = source.FirstOrDefault<GameFile>((Func<GameFile, bool>) (l => l.FileType == GameFileType.Launcher));
        if (gameFile1 != null)
          return Path.Combine(this.InstallPath, gameFile1.FileName);
        IEnumerable<GameFile> gameFiles = source.Where<GameFile>((Func<GameFile, bool>) (l =>
        {
          if (l.FileType != GameFileType.Executable)
            return l.FileType == GameFileType.Stub;
          return true;
        }));
        if (gameFiles == null)
          return (string) null;
        string str1 = (string) null;
        // The fallback is the first platform file of any type, so it can be a file that is neither
        // executable nor stub.
        GameFile gameFile2 = source.First<GameFile>();
        string str2 = Path.Combine(this.InstallPath, gameFile2.FileName);
        foreach (GameFile gameFile3 in gameFiles)
        {
          string path = Path.Combine(this.InstallPath, gameFile3.FileName);
          if (File.Exists(path) || Directory.Exists(path))
          {
            if (gameFile3.FileType == GameFileType.Executable)
              return path;
            // Only the first existing stub is kept. A later existing executable still returns at
            // once, so for an existing stub A followed by an existing executable B the result is
            // B.
            if (string.IsNullOrEmpty(str1))
              str1 = path;
          }
        }
        if (str1 == null)
          return str2;
        return str1;
      }
    }

    public bool IsWoWBeta
    {
      get
      {
        // Applies only to the game with ID 1. It is true when any of four specific executable
        // names exists directly in the install folder.
        if (this.Game.Id != 1)
          return false;
        if (File.Exists(Path.Combine(this.InstallPath, "WowB.exe")) || File.Exists(Path.Combine(this.InstallPath, "WowB-64.exe")) || File.Exists(Path.Combine(this.InstallPath, "WowT.exe")))
          return true;
        return File.Exists(Path.Combine(this.InstallPath, "WowT-64.exe"));
      }
    }

    public string GameVersionFlavor
    {
      get
      {
        return this._gameVersionFlavor;
      }
      set
      {
        this.SetField<string>(ref this._gameVersionFlavor, value, "GameVersionFlavor");
      }
    }

    /// <summary>
    /// Created on first use with SaveToDisk as its action. UninstallAddon raises and lowers the
    /// count around each call.
    /// </summary>
    private ConcurrentActionLock UninstallWriteLock
    {
      get
      {
        if (this._uninstallWriteLock == null)
          this._uninstallWriteLock = new ConcurrentActionLock(new Action(this.SaveToDisk));
        return this._uninstallWriteLock;
      }
    }

    /// <summary>
    /// Public so callers outside the loader can raise the event too. The sender is always null.
    /// </summary>
    public static void RaiseInstancesLoaded()
    {
      EventHandler instancesLoaded = GameInstance<TSelf, TAddon>.InstancesLoaded;
      if (instancesLoaded == null)
        return;
      instancesLoaded((object) null, new EventArgs());
    }

    private static void RaiseInstancesSaved()
    {
      EventHandler eventHandler = GameInstance<TSelf, TAddon>.InstancesSaved;
      if (eventHandler == null)
        return;
      eventHandler((object) null, new EventArgs());
    }

    /// <summary>
    /// Runs once for each closed type on its first use. The path build and Start share one try, so
    /// if building the path throws, the install task manager is never started.
    /// </summary>
    static GameInstance()
    {
      string name = typeof (TSelf).Name;
      GameInstance<TSelf, TAddon>.Logger = new LogCategory(name);
      try
      {
        GameInstance<TSelf, TAddon>._fullFilePath = Path.Combine(RadiumApp.DataPath, "GameInstances", string.Format("{0}.json", (object) name));
        GameInstance<TSelf, TAddon>._installTaskManager.Start();
      }
      catch (Exception ex)
      {
        GameInstance<TSelf, TAddon>.Logger.Error(ex, "Unable to initialize game instance database.", (object) null);
      }
    }

    /// <summary>
    /// An instance method that loads every instance of this type, not just this one.
    /// </summary>
    void IGameInstance.LoadFromDisk()
    {
      GameInstance<TSelf, TAddon>.LoadInstancesFromDisk();
    }

    /// <summary>
    /// Only deserialization runs under the file lock, and registration happens after it is
    /// released. If deserialization throws, the outer catch only logs, so HasLoadedInstances stays
    /// false and later saves are refused, leaving the unreadable file untouched.
    /// </summary>
    public static void LoadInstancesFromDisk()
    {
      try
      {
        TSelf[] source;
        using (GameInstance<TSelf, TAddon>._fileLock.Enter())
        {
          if (!new FileInfo(GameInstance<TSelf, TAddon>._fullFilePath).Exists)
          {
            GameInstance<TSelf, TAddon>.Logger.Info("Unable to load game instances from disk. No file was found at: " + GameInstance<TSelf, TAddon>._fullFilePath, (object) null);
            GameInstance<TSelf, TAddon>.HasLoadedInstances = true;
            GameInstance<TSelf, TAddon>.RaiseInstancesLoaded();
            return;
          }
          source = GameInstance<TSelf, TAddon>.DeserializeInstances();
        }
        int length = source != null ? source.Length : 0;
        GameInstance<TSelf, TAddon>.Logger.Info(string.Format("LoadInstancesFromDisk loaded {0} instances", (object) length), (object) null);
        if (source != null && source.Length != 0)
        {
          // Each instance is registered inside its own try, so one failure is logged and skips
          // only that instance.
          foreach (TSelf gameInstance in source)
          {
            try
            {
              // Rebuilds the lazy dictionaries and applies migrations before the install-path
              // lookup, so the registered object is fully initialized.
              gameInstance.InitAfterLoadFromDisk();
              // A loaded instance whose install path is already registered replaces the registered
              // one. The exception is game type 432, which may keep several instances on one path.
              IGameInstance instanceByInstallPath = GameInstanceDatabase.Instance.GetGameInstanceByInstallPath(gameInstance._installPath);
              if (gameInstance._gameTypeID != 432 && instanceByInstallPath != null)
              {
                GameInstanceDatabase.Instance.ReplaceGameInstance(instanceByInstallPath.Guid, (IGameInstance) gameInstance);
              }
              else
              {
                // A new instance is added only while its folder still exists, so a deleted install
                // silently drops out of the database. It then also drops out of the file on the
                // next save.
                if (new DirectoryInfo(gameInstance._installPath).Exists)
                  GameInstanceDatabase.Instance.AddGameInstance((IGameInstance) gameInstance, false);
              }
            }
            catch (Exception ex)
            {
              GameInstance<TSelf, TAddon>.Logger.Error(ex, "Failed to load game instance from disk", gameInstance.LogData);
            }
          }
          // This query finds instances that share an install path, but its result is discarded, so
          // it only has an effect if the enumeration throws.
          try
          {
            ((IEnumerable<TSelf>) ((IEnumerable<TSelf>) ((IEnumerable<IGrouping<string, TSelf>>) ((IEnumerable<TSelf>) source).GroupBy<TSelf, string>((Func<TSelf, string>) (i => i._installPath)).Where<IGrouping<string, TSelf>>((Func<IGrouping<string, TSelf>, bool>) (g => g.Count<TSelf>() > 1)).ToList<IGrouping<string, TSelf>>()).SelectMany<IGrouping<string, TSelf>, TSelf>((Func<IGrouping<string, TSelf>, IEnumerable<TSelf>>) (g => (IEnumerable<TSelf>) g))).ToArray<TSelf>()).Any<TSelf>();
          }
          catch (Exception ex)
          {
            GameInstance<TSelf, TAddon>.Logger.Error(ex, (string) null, (object) null);
          }
        }
        GameInstance<TSelf, TAddon>.HasLoadedInstances = true;
        GameInstance<TSelf, TAddon>.RaiseInstancesLoaded();
      }
      catch (Exception ex)
      {
        GameInstance<TSelf, TAddon>.Logger.Error(ex, (string) null, (object) null);
      }
    }

    /// <summary>
    /// Reads the whole file with a default JsonSerializer. A file holding JSON null yields null,
    /// which LoadInstancesFromDisk treats as zero instances.
    /// </summary>
    private static TSelf[] DeserializeInstances()
    {
      using (StreamReader textReader = new StreamReader(GameInstance<TSelf, TAddon>._fullFilePath))
        return (TSelf[]) (object) new JsonSerializer().Deserialize((TextReader) textReader, typeof (TSelf[]));
    }

    /// <summary>
    /// Filters the shared database by type, so only instances of this TSelf are returned.
    /// </summary>
    public static IEnumerable<TSelf> GetAllInstances()
    {
      return GameInstanceDatabase.Instance.GetAll().OfType<TSelf>();
    }

    /// <summary>
    /// Each removal raises RemovedFromDatabase first. Nothing is saved, so the file keeps the
    /// instances until the next save.
    /// </summary>
    public static void RemoveAllInstances()
    {
      foreach (TSelf allInstance in GameInstance<TSelf, TAddon>.GetAllInstances())
        allInstance.RemoveFromDatabase();
    }

    /// <summary>
    /// Saves every instance of this type, not only this one. The Saved event is raised afterwards
    /// even when the save was refused or failed, because SaveInstancesToDisk catches all
    /// exceptions.
    /// </summary>
    public virtual void SaveToDisk()
    {
      GameInstance<TSelf, TAddon>.SaveInstancesToDisk();
      this.RaiseGameInstanceChanged(GameInstancesChangedReason.Saved, (string) null);
    }

    public static void SaveInstancesToDisk()
    {
      try
      {
        // Saving before the first load would overwrite the file on disk with an empty or partial
        // list, so the save is refused until HasLoadedInstances is set.
        if (!GameInstance<TSelf, TAddon>.HasLoadedInstances)
        {
          GameInstance<TSelf, TAddon>.Logger.Warn("GameInstance DB tried to save before it was loaded!", (object) null);
        }
        else
        {
          using (GameInstance<TSelf, TAddon>._fileLock.Enter())
          {
            // Each instance copies its live dictionaries into the serialized arrays before the
            // whole array is written.
            TSelf[] instances = GameInstance<TSelf, TAddon>.GetAllInstances().ToArray<TSelf>();
            foreach (TSelf gameInstance in instances)
              gameInstance.PrepareForSerialization();
            // The type name is only used in the log messages. It falls back to "GameInstance" when
            // there are no instances to save.
            string typeName = instances.Any<TSelf>() ? ((object) instances.First<TSelf>()).GetType().Name : "GameInstance";
            Stopwatch stopwatch = Stopwatch.StartNew();
            GameInstance<TSelf, TAddon>.Logger.Info(string.Format("GameInstance.SaveInstancesToDisk: Saving {0} DB with {1} items", (object) typeName, (object) instances.Length), (object) null);
            // The file lock is entered a second time on the same thread while already held; this
            // nesting only works because SmartLock is re-entered by the owning thread.
            using (GameInstance<TSelf, TAddon>._fileLock.Enter())
            {
              Directory.CreateDirectory(Path.GetDirectoryName(GameInstance<TSelf, TAddon>._fullFilePath));
              string contents = JsonConvert.SerializeObject((object) instances, Formatting.Indented);
              // An empty serialization is rejected before the atomic write, so the file on disk is
              // never replaced with nothing. For an empty array the serializer produces "[]",
              // which is not rejected.
              if (contents.IsNullOrEmpty())
                throw new Exception("Unable to save instances. Serialized value is null.");
              FileEx.AtomicWriteAllText(GameInstance<TSelf, TAddon>._fullFilePath, contents);
            }
            stopwatch.Stop();
            GameInstance<TSelf, TAddon>.Logger.Info(string.Format("GameInstance.SaveInstancesToDisk: Saved {0} DB, which took {1}ms", (object) typeName, (object) stopwatch.ElapsedMilliseconds), (object) null);
            // Handlers of InstancesSaved run while _fileLock is still held, so a handler that
            // waits on another thread which needs the lock will deadlock.
            GameInstance<TSelf, TAddon>.RaiseInstancesSaved();
            GameInstance<TSelf, TAddon>.Logger.Debug("Saved game instances to: " + GameInstance<TSelf, TAddon>._fullFilePath, (object) null);
          }
        }
      }
      catch (Exception ex)
      {
        GameInstance<TSelf, TAddon>.Logger.Error(ex, (string) null, (object) null);
      }
    }

    /// <summary>
    /// Every constructor path runs Init first, so the lazy dictionaries exist before any derived
    /// constructor body runs.
    /// </summary>
    protected GameInstance()
    {
      this.Init();
    }

    protected void InitAfterLoadFromDisk()
    {
      // The shallow copy keeps the values that were deserialized, such as the flavor, so
      // PerformMigrations can compare the old state with the state after Init recomputes it.
      GameInstance<TSelf, TAddon> prevInstance = this.MemberwiseClone() as GameInstance<TSelf, TAddon>;
      // Init must run after deserialization because the JSON serializer fills the fields without
      // calling this constructor path. Init rebuilds the lazy dictionaries from _installedAddons
      // and _cachedScans.
      this.Init();
      this.PerformMigrations(prevInstance);
    }

    private void PerformMigrations(GameInstance<TSelf, TAddon> prevInstance)
    {
      // CheckIsFlavorConverted compares the copy taken before Init with the current state. The
      // name is then passed through the flavor-conversion rename, which also receives
      // WasNameManuallyChanged.
      this.ConversionData.IsFlavorConverted = TempPatchHelper.CheckIsFlavorConverted(prevInstance, this);
      this.Name = TempPatchHelper.GetWoWGameInstanceNameAfterFlavorConversion(this.Name, this.GameVersionFlavor, this.WasNameManuallyChanged);
    }

    protected void Init()
    {
      // The flavor is assigned through SetField, so a flavor detected now replaces the
      // deserialized one. The copy taken in InitAfterLoadFromDisk keeps the old value for
      // comparison.
      this.SetGameVersionFlavor();
      // The lazy dictionaries capture the current _installedAddons array. This call therefore has
      // to follow deserialization and come before any access to InstalledAddonsByID.
      this.ResetInstalledAddonsByID();
      // Folder names are keyed without regard to case, matching how folder names are compared
      // elsewhere in matching. Entries without a folder name cannot be keyed, so they are dropped.
      this._cachedScansByPath = new Lazy<ConcurrentDictionary<string, ScanResult>>((Func<ConcurrentDictionary<string, ScanResult>>) (() =>
      {
        ConcurrentDictionary<string, ScanResult> concurrentDictionary = new ConcurrentDictionary<string, ScanResult>((IEqualityComparer<string>) StringComparer.InvariantCultureIgnoreCase);
        if (this._cachedScans != null)
        {
          foreach (ScanResult scanResult in this._cachedScans)
          {
            if (scanResult.Foldername.IsNullOrEmpty())
            {
              GameInstance<TSelf, TAddon>.Logger.Debug("Skipping invalid scan result", (object) scanResult);
            }
            else
            {
              concurrentDictionary[scanResult.Foldername] = scanResult;
            }
          }
        }
        return concurrentDictionary;
      }));
    }

    private void OverrideWoWInstanceName()
    {
    }

    /// <summary>
    /// Rejects IDs below 1 and an empty name or path. It then creates the install folder if it is
    /// missing, which is why IsValid is set to true without calling DetermineIsValid.
    /// </summary>
    protected GameInstance(int gameTypeID, string name, string installPath)
      : this()
    {
      if (gameTypeID < 1)
        throw new ArgumentException("gameTypeID must be 1 or greater", "gameTypeID");
      if (name.IsNullOrEmpty())
        throw new ArgumentException("name cannot be null or empty", "name");
      if (installPath.IsNullOrEmpty())
        throw new ArgumentException("installPath must exist on disk", "installPath");
      if (!Directory.Exists(installPath))
      {
        GameInstance<TSelf, TAddon>.Logger.Info("Creating new game instance at: " + installPath, (object) null);
        Directory.CreateDirectory(installPath);
      }
      this._gameTypeID = gameTypeID;
      // Stored as given, without normalisation. Initialize normalises it later.
      this._installPath = installPath;
      this._name = name;
      this._preferenceReleaseType = ProjectFileReleaseType.Release;
      this._preferenceAlternateFile = false;
      this._isValid = true;
      this._isEnabled = true;
      this._guid = Guid.NewGuid();
      try
      {
        // Flavor detection runs again now that _installPath is set, because the call made through
        // this() ran without a path. A detection failure is only logged.
        this.SetGameVersionFlavor();
      }
      catch (Exception ex)
      {
        GameInstance<TSelf, TAddon>.Logger.Error(ex, (string) null, (object) null);
      }
      // When a flavor was detected, the name passed in is replaced by a flavor-based name.
      this.OverrideGameNameWithFlavor();
      // The Guid is written to a hidden meta file inside the install folder. This lets the same
      // folder be recognised later as this instance.
      this.WriteGuidToDisk();
      // Addon sync gets a profile bound to this instance's Guid. This only happens when the field
      // is null, and the field initializer normally prevents that.
      if (!this.SupportsAddonSync || this._syncProfile != null)
        return;
      this._syncProfile = new CSyncProfile(this.Guid);
    }

    /// <summary>
    /// Notifies only the derived properties, so bound views recompute them from the addon
    /// dictionary.
    /// </summary>
    public void RefreshOutOfDate()
    {
      this.OnPropertyChanged("OutOfDateCount");
      this.OnPropertyChanged("StatusText");
      this.OnPropertyChanged("IsUpdateAllAddonsAllowed");
    }

    /// <summary>
    /// Does nothing before Initialize completes. Afterwards it refreshes each addon's status,
    /// including addons without an installed file.
    /// </summary>
    protected void UpdatAddonStatus()
    {
      if (!this._isInitialized)
        return;
      foreach (TAddon addon in (IEnumerable<TAddon>) this.InstalledAddonsByID.Values)
        ((AddonInstance) addon).RefreshStatus(false);
    }

    /// <summary>
    /// Example: 10 addons, DisplayedAddonsCount 4, 2 tasks running and 3 queued give "4 of 10
    /// addons shown, 2 updating, 3 queued". The task counts come from the static manager and
    /// include tasks of other instances of this type.
    /// </summary>
    protected string GetDefaultStatusText()
    {
      List<string> statusParts = new List<string>();
      // A DisplayedAddonsCount of -1 means no matches. A count of 0, or one that covers all
      // addons, shows the full summary. Anything else shows "X of N shown".
      if (this.DisplayedAddonsCount == -1)
        statusParts.Add("No addon matches found");
      else if (this.DisplayedAddonsCount == 0 || this.InstalledAddonsByID.Count <= this.DisplayedAddonsCount)
      {
        statusParts.Add(this.InstalledAddonsByID.Count.ToSingularOrPlural("{0} addon installed", "{0} addons installed"));
        if (this.OutOfDateCount > 0)
          statusParts.Add(this.OutOfDateCount.ToSingularOrPlural("{0} update available", "{0} updates available"));
      }
      else
        statusParts.Add(this.DisplayedAddonsCount.ToString() + " of " + this.InstalledAddonsByID.Count.ToSingularOrPlural("{0} addon", "{0} addons") + " shown");
      int runningCount = GameInstance<TSelf, TAddon>.InstallTaskManager.RunningCount;
      if (runningCount > 0)
        statusParts.Add(runningCount.ToString() + " updating");
      int queueCount = GameInstance<TSelf, TAddon>.InstallTaskManager.QueueCount;
      // The queued count is added only when tasks are running. When tasks are queued but none are
      // running, the queue is not shown.
      if (runningCount > 0)
        statusParts.Add(queueCount.ToString() + " queued");
      return string.Join(", ", statusParts.ToArray());
    }

    /// <summary>
    /// A linear search over all cached results. If several results share a fingerprint, whichever
    /// the dictionary enumerates first is returned.
    /// </summary>
    public ScanResult GetScanResultByFingerprint(long fingerprint)
    {
      if (this.CachedScanResults == null)
        return (ScanResult) null;
      return Enumerable.FirstOrDefault<ScanResult>(Enumerable.Cast<ScanResult>((IEnumerable) this.CachedScanResults.Values), (Func<ScanResult, bool>) (s => s.Fingerprint == fingerprint));
    }

    protected virtual void PrepareForSerialization()
    {
      // The ID dictionary is the live store. It is copied back into the serialized array here,
      // because only _installedAddons is written to JSON.
      this._installedAddons = this.InstalledAddonsByID?.Values?.ToArray<TAddon>();
      // After a completed scan this is usually empty, because PostProcessMatches clears the
      // results.
      this._cachedScans = Enumerable.ToArray<ScanResult>((IEnumerable<ScanResult>)this.CachedScanResults.Values);
    }

    /// <summary>
    /// Any exception from the callback is logged and turned into an empty array, as is a missing
    /// callback.
    /// </summary>
    public int[] GetAdditionalInstalledAddons()
    {
      Func<int[]> getInstalledAddons = this._getInstalledAddons;
      if (getInstalledAddons != null)
      {
        try
        {
          return getInstalledAddons();
        }
        catch (Exception ex)
        {
          GameInstance<TSelf, TAddon>.Logger.Error(ex, (string) null, (object) null);
        }
      }
      return new int[0];
    }

    public void SetInstalledAddonsFunc(Func<int[]> func)
    {
      this._getInstalledAddons = func;
    }

    protected void WriteGuidToDisk()
    {
      string metaFilePath = GameManager.GetMetaFilePath(this.InstallPath);
      try
      {
        // A missing install folder marks the instance invalid through the IsValid setter, which
        // raises IsValidChanged. The attribute step below then fails and only logs.
        if (!Directory.Exists(this.InstallPath))
        {
          this.IsValid = false;
          return;
        }
        else
        {
          bool writeMetaFile = false;
          if (File.Exists(metaFilePath))
          {
            // An existing meta file with a different Guid is replaced, so the folder becomes bound
            // to this instance.
            if (GameManager.GetExistingGuid(this.InstallPath) != this._guid.ToString())
            {
              File.Delete(metaFilePath);
              writeMetaFile = true;
            }
          }
          else
            writeMetaFile = true;
          if (writeMetaFile)
          {
            // With append set to false the file is overwritten. The Guid is written in its default
            // string form, the same form the ToString comparison above uses.
            using (StreamWriter streamWriter = new StreamWriter(metaFilePath, false))
              streamWriter.Write((object) this.Guid);
          }
        }
      }
      catch (Exception ex)
      {
        GameInstance<TSelf, TAddon>.Logger.Error(ex, "Unable to write game instance GUID to disk", (object) null);
      }
      try
      {
        // This step still runs after a failed or skipped write. If the meta file is missing,
        // GetAttributes throws and only an error is logged.
        if ((File.GetAttributes(metaFilePath) & FileAttributes.Hidden) == FileAttributes.Hidden)
          return;
        File.SetAttributes(metaFilePath, FileAttributes.Hidden);
      }
      catch (Exception ex)
      {
        GameInstance<TSelf, TAddon>.Logger.Error(ex, "Unable to reset game instance GUID file attributes", (object) null);
      }
    }

    public bool InitializePermissionsCheck()
    {
      try
      {
        GameInstance<TSelf, TAddon>.Logger.Trace("Initializing permissions for " + this.Name, (object) null);
        // Sections builds an array on first read and so is never null here. The check only
        // protects callers if that changes.
        if (this.Sections == null)
          return this.HasSufficientPermissions;

        foreach (CategorySection section in this.Sections)
        {
          // Sections without a platform-safe path are not probed and do not affect the result.
          if (section.GetPlatformSafePath() != null)
          {
            // A section without a directory is bound to the install path before it is tested.
            if (section.Directory == null)
              section.SetDirectory(this.InstallPath);

            if (section.Directory != null && section.Directory.Exists)
            {
              // Write access is tested by creating and deleting a probe folder. Any exception,
              // including the one thrown when the folder did not appear, sets
              // HasSufficientPermissions to false.
              var tempFolderForPermissionsCheck = Path.Combine(section.Directory.FullName, "FenlaLiaPermissionTest");
              Directory.CreateDirectory(tempFolderForPermissionsCheck);
              if (!Directory.Exists(tempFolderForPermissionsCheck))
              {
                throw new Exception();
              }
              Directory.Delete(tempFolderForPermissionsCheck);
            }
          }
        }
        // This line is reached only after every section with a platform path has passed the probe.
        this.HasSufficientPermissions = true;
      }
      catch (Exception)
      {
        this.HasSufficientPermissions = false;
      }
      // Returns the stored flag, so the caller sees the same value the property change
      // notification reported.
      return this.HasSufficientPermissions;
    }

    /// <summary>
    /// Uses the first section when the addon's parent has no category section. Otherwise it uses
    /// the section with the same Id. It returns null when no section applies, and reads ParentAddon
    /// without a null check.
    /// </summary>
    public DirectoryInfo GetAddonInstallPath(BaseAddon addon)
    {
      if (addon == null)
        throw new ArgumentNullException("addon");
      CategorySection categorySection1 = (CategorySection) null;
      if (addon.ParentAddon.CategorySection == null)
      {
        if (this.Sections != null && ((IEnumerable<CategorySection>) this.Sections).Any<CategorySection>())
          categorySection1 = ((IEnumerable<CategorySection>) this.Sections).FirstOrDefault<CategorySection>();
      }
      else
        categorySection1 = ((IEnumerable<CategorySection>) this.Sections).FirstOrDefault<CategorySection>((Func<CategorySection, bool>) (p => p.Id == addon.ParentAddon.CategorySection.Id));
      if (categorySection1 == null)
        return (DirectoryInfo) null;
      return categorySection1.Directory;
    }

    /// <summary>
    /// The permission check runs in the worker's completion handler. The callback receives its
    /// result and an empty message, and only when a callback was given.
    /// </summary>
    public void RepairFolderPermissions(RepairFolderPermissionsCallback callback = null)
    {
      DiscretionaryAccessControlWorker controlWorker = new DiscretionaryAccessControlWorker();
      controlWorker.RunWorkerCompleted += (RunWorkerCompletedEventHandler) ((sender, e) =>
      {
        bool initializePermissionsCheck = this.InitializePermissionsCheck();
        if (callback == null)
          return;
        callback(initializePermissionsCheck, "");
      });
      controlWorker.DoFixPermissions(this.InstallPath);
    }

    private void RepairFolderPermissionsCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      this.InitializePermissionsCheck();
    }

    public virtual bool Initialize(bool updateRemoteCache)
    {
      // Initialize runs only once per instance. A second call returns false and does nothing.
      if (this._isInitialized)
        return false;
      // The shared addon database is initialized here, with updateRemoteCache passed through.
      this.AddonDatabase.Initialize(false, updateRemoteCache, true);
      // The backing field is written directly, so no change notification is sent and the sections
      // are not rebuilt for the normalised path.
      this._installPath = FileUtility.GetNormalizedPath(this._installPath, true);
      this.SetGameVersionFlavor();
      // The backing field is written directly, so no IsValid change notification or database event
      // is raised during initialization.
      this._isValid = this.DetermineIsValid();
      this.InitializePermissionsCheck();
      // An existing profile is kept and only rebound to this Guid, so its saved preferences and
      // transactions stay intact.
      if (this.SupportsAddonSync)
      {
        if (this._syncProfile == null)
          this._syncProfile = new CSyncProfile(this.Guid);
        else
          this._syncProfile.GameInstanceGuid = this.Guid;
        this.SyncProfile.Initialize();
      }
      // Addon status is refreshed before _isInitialized is set. UpdatAddonStatus returns early
      // when not initialized, so this refresh never takes effect here.
      if (this.IsValid)
        this.UpdatAddonStatus();
      this._isInitialized = true;
      return true;
    }

    public void InitializeSections()
    {
      List<CategorySection> categorySectionList = new List<CategorySection>();
      try
      {
        if (this.Game.CategorySections == null)
          return;
        foreach (CategorySection categorySection in this.Game.CategorySections)
        {
          if (categorySection.GetPlatformSafePath() != null)
          {
            // Each section is copied so that SetDirectory binds the copy to this install path
            // without changing the shared Game definition.
            CategorySection copy = new CategorySection();
            copy.Id = categorySection.Id;
            copy.GameId = categorySection.GameId;
            copy.Name = categorySection.Name;
            copy.PackageType = categorySection.PackageType;
            copy.Path = categorySection.Path;
            copy.SetDirectory(this.InstallPath);
            copy.InitialInclusionPattern = categorySection.InitialInclusionPattern;
            copy.ExtraIncludePattern = categorySection.ExtraIncludePattern;
            categorySectionList.Add(copy);
          }
        }
      }
      catch (Exception ex)
      {
        GameInstance<TSelf, TAddon>.Logger.Error(ex, "Unable to load category section information", (object) null);
      }
      finally
      {
        // The assignment sits in finally, so Sections is always an array, possibly empty, even
        // when the game has no sections or loading throws. This keeps the Sections getter from
        // retrying endlessly.
        this._sections = categorySectionList.ToArray();
      }
    }

    /// <summary>
    /// Only asks a running scan to cancel. Nothing is saved and the instance stays registered.
    /// </summary>
    public virtual void Shutdown()
    {
      if (this._scanWorker == null || !this._scanWorker.IsBusy)
        return;
      this._scanWorker.CancelAsync();
    }

    public void Cleanup()
    {
      if (this.InstalledAddonsByID == null)
        return;
      // Goes through the InstallPath setter. If normalisation changes the stored value, sections
      // are rebuilt and an update check starts once initialized.
      this.InstallPath = FileUtility.GetNormalizedPath(this.InstallPath, true);
      // Addons that are null or have no ParentAddon are removed. The list is copied before any
      // removal takes place.
      foreach (AddonInstance addon in Enumerable.ToList<AddonInstance>(Enumerable.Cast<AddonInstance>((IEnumerable) Enumerable.Where<TAddon>((IEnumerable<TAddon>) this.InstalledAddonsByID.Values, (Func<TAddon, bool>) (p =>
      {
        if ((object) p != null)
          return (object) p.ParentAddon == null;
        return true;
      })))))
        this.RemoveAddOn(addon.ID);
      // Addons left in the Downloading state are reset to Normal, because no download can still be
      // in progress for them.
      foreach (TAddon addon in Enumerable.Where<TAddon>((IEnumerable<TAddon>) this.InstalledAddonsByID.Values, (Func<TAddon, bool>) (p => p.Status == AddonStatus.Downloading)))
        addon.SetStatus(AddonStatus.Normal, false);
      this.RemoveBlacklistedFiles();
    }

    public void RemoveBlacklistedFiles()
    {
      List<FileInfo> fileInfoList = new List<FileInfo>();
      DirectoryInfo targetDir = new DirectoryInfo(this.InstallPath);
      // Each blacklist entry is used as a GetFiles search pattern over the whole install tree, so
      // wildcard patterns match many files.
      foreach (FileInfo[] collection in Enumerable.Select<string, FileInfo[]>((IEnumerable<string>) Dratavo.Radium.Addons.AddonConstants.AddonBlacklistFiles, (Func<string, FileInfo[]>) (blacklistFile => targetDir.GetFiles(blacklistFile, SearchOption.AllDirectories))))
        fileInfoList.AddRange((IEnumerable<FileInfo>) collection);
      if (fileInfoList.Count <= 0)
        return;
      GameInstance<TSelf, TAddon>.Logger.Info("Removing " + fileInfoList.Count.ToString() + " blacklisted files from " + this.InstallPath, (object) null);
      // Blacklisted file names are searched through the whole install tree, and the matches are
      // deleted in one synchronous task.
      DeleteFilesInstallTask.Create(null, fileInfoList.ToArray(), null, null, false, new InstallTaskReportsStatusType?()).Run();
    }

    AddonInstance IGameInstance.GetAddonById(int addonID)
    {
      TAddon addon;
      if (this.InstalledAddonsByID.TryGetValue(addonID, out addon))
        return (AddonInstance) addon;
      return (AddonInstance) null;
    }

    /// <summary>
    /// Returns null for an untracked ID, because TAddon is a reference type.
    /// </summary>
    public TAddon GetAddOnById(int addonID)
    {
      TAddon addon;
      if (this.InstalledAddonsByID.TryGetValue(addonID, out addon))
        return addon;
      return default (TAddon);
    }

    /// <summary>
    /// Compares on-disk names without regard to case, and only among addons with an installed file.
    /// </summary>
    public TAddon GetAddOnByFilename(string filename)
    {
      return Enumerable.FirstOrDefault<TAddon>((IEnumerable<TAddon>) this.InstalledAddons, (Func<TAddon, bool>) (a =>
      {
        if (a.InstalledFile != null)
          return a.InstalledFileNameOnDisk.Equals(filename, StringComparison.InvariantCultureIgnoreCase);
        return false;
      }));
    }

    /// <summary>
    /// A tracked addon's own preference wins. Otherwise the instance-wide preference applies.
    /// </summary>
    public ProjectFileReleaseType GetReleasePreference(BaseAddon addon)
    {
      TAddon addOnById = this.GetAddOnById(addon.ID);
      if ((object) addOnById == null)
        return this.PreferenceReleaseType;
      return addOnById.PreferenceReleaseType;
    }

    public bool GetAlternatePreference(BaseAddon addon)
    {
      TAddon addOnById = this.GetAddOnById(addon.ID);
      if ((object) addOnById == null)
        return this.PreferenceAlternateFile;
      return addOnById.PreferenceAlternateFile;
    }

    public AddonFile GetLatestFile(BaseAddon addon, bool acceptAny = true)
    {
      if (addon == null)
        throw new ArgumentNullException("addon", "addon cannot be null");
      ProjectFileReleaseType releasePref = this.GetReleasePreference(addon);
      // Combines the release and alternate-file preferences with this instance's game version and
      // flavor. When no file qualifies, the addon's DefaultFile is returned, which can itself be
      // null.
      return addon.GetLatestFile(releasePref, this.GameVersion, this.GetAlternatePreference(addon), acceptAny, this.GameVersionFlavor) ?? addon.DefaultFile;
    }

    public void CheckForUpdates(bool allowDuringInstall = false)
    {
      // A scan already in progress is not restarted. During an install the scan is skipped unless
      // the caller explicitly allows it.
      if (this.ScanWorker.IsBusy || !allowDuringInstall && this.IsInstalling)
        return;
      EventWaitHandle scanWorkerComplete = this.ScanWorkerComplete;
      // The handle is reset before the worker starts, so a waiter blocks until
      // ScanWorker_Completed sets it again.
      if (scanWorkerComplete != null)
        scanWorkerComplete.Reset();
      // ScanWorker was read in the check above, so the completion handle exists by this point.
      // RunWorkerAsync starts DoWork on a background thread.
      this.ScanWorker.RunWorkerAsync();
    }

    public void UpdateAll(bool isAutoUpdate, IAddonsInstallTaskTracker tracker = null)
    {
      // Auto-updates are skipped for a disabled instance. A manual update-all still runs.
      if (!this.IsEnabled & isAutoUpdate)
        return;
      List<TAddon> addonList = (List<TAddon>) null;
      // A manual update-all takes every addon flagged IncludeInUpdateAll. Whether an update is
      // available is not checked here.
      if (!isAutoUpdate)
        addonList = Enumerable.ToList<TAddon>(Enumerable.Where<TAddon>((IEnumerable<TAddon>) this.InstalledAddonsByID.Values, (Func<TAddon, bool>) (p => p.IncludeInUpdateAll)));
      else
        addonList = Enumerable.ToList<TAddon>(Enumerable.Where<TAddon>((IEnumerable<TAddon>) this.InstalledAddonsByID.Values, (Func<TAddon, bool>) (p =>
        {
          if (p.IncludeInUpdateAll)
          {
            bool? autoInstallUpdates = p.PreferenceAutoInstallUpdates;
            // A null per-addon auto-install preference counts as false, so an addon is
            // auto-updated only after it explicitly opts in.
            int autoInstall = autoInstallUpdates.HasValue ? (autoInstallUpdates.Value ? 1 : 0) : 0;
            if (autoInstall != 0)
              return autoInstall != 0;
          }
          return false;
        })));
      // With no eligible addons the method returns before anything is queued.
      if (addonList.Count == 0)
        return;
      using (List<TAddon>.Enumerator enumerator = addonList.GetEnumerator())
      {
        while (enumerator.MoveNext())
        {
          // LatestFile is used without a null check. UpdateAddOn catches the resulting exception,
          // logs it and returns null for that addon.
          IInstallTask installTask = this.UpdateAddOn(enumerator.Current.ID, enumerator.Current.LatestFile, false);
          // The tracker learns of each queued task together with this instance's Guid and the
          // addon ID. A null task, meaning the manager was unavailable or an error occurred, is
          // not reported.
          if (installTask != null && tracker != null && tracker != null)
            tracker.InstallAddonTask(new Dratavo.Radium.DesktopService.Features.Mods.Contracts.InstallAddonRequest()
            {
              gameInstanceGuid = this._guid.ToString(),
              addonId = enumerator.Current.ID
            }, installTask, true);
        }
      }
    }

    public void ResetInstalledAddonsByID()
    {
      // The dictionary is built on first access from the deserialized array. Addons that share an
      // ID cause the ConcurrentDictionary constructor to throw.
      this._installedAddonsByID = new Lazy<ConcurrentDictionary<int, TAddon>>((Func<ConcurrentDictionary<int, TAddon>>) (() =>
      {
        if (this._installedAddons == null)
          return new ConcurrentDictionary<int, TAddon>();
        return new ConcurrentDictionary<int, TAddon>((IEnumerable<KeyValuePair<int, TAddon>>) Enumerable.Select<TAddon, KeyValuePair<int, TAddon>>((IEnumerable<TAddon>) this._installedAddons, (Func<TAddon, KeyValuePair<int, TAddon>>) (addon => new KeyValuePair<int, TAddon>(addon.ID, addon))));
      }));
    }

    protected void ScanWorker_Completed(object sender, RunWorkerCompletedEventArgs e)
    {
      try
      {
        // The scan counts as successful only when it was neither cancelled nor ended with an
        // error.
        this.DoScanComplete(!e.Cancelled && e.Error == null);
      }
      catch (Exception ex)
      {
        GameInstance<TSelf, TAddon>.Logger.Error(ex, (string) null, (object) null);
      }
      finally
      {
        // The handle is set in finally, so waiters are released even when DoScanComplete throws.
        EventWaitHandle scanWorkerComplete = this.ScanWorkerComplete;
        if (scanWorkerComplete != null)
          scanWorkerComplete.Set();
      }
    }

    /// <summary>
    /// Copies the files of source directly into target, overwriting same-named files, then recurses
    /// into each subfolder. Nothing is copied when target already contains a subfolder named like
    /// source.
    /// </summary>
    public static void CopyAll(DirectoryInfo source, DirectoryInfo target)
    {
      if (!Directory.Exists(target.FullName))
        Directory.CreateDirectory(target.FullName);
      if (Directory.Exists(Path.Combine(target.FullName, source.Name)))
        return;
      foreach (FileInfo file in source.GetFiles())
        file.CopyTo(Path.Combine(target.ToString(), file.Name), true);
      foreach (DirectoryInfo subDirectory in source.GetDirectories())
      {
        DirectoryInfo target1 = target.CreateSubdirectory(subDirectory.Name);
        GameInstance<TSelf, TAddon>.CopyAll(subDirectory, target1);
      }
    }

    protected void ScanWorker_DoWork(object sender, DoWorkEventArgs e)
    {
      GameInstance<TSelf, TAddon>.Logger.Info("ScanWorker_DoWork - Starting scan...", (object) null);
      // ScanStarted is raised on the worker thread with null event arguments.
      EventHandler scanStarted = this.ScanStarted;
      if (scanStarted != null)
        scanStarted(this, (EventArgs) null);
      this.IsScanning = true;
      this.StatusText = "Scanning addons...";
      // Invalid installs are dropped before scanning, so they are not matched or saved again.
      this.ProcessInvalidInstalls();
      // Scanner errors are logged inside ScanAddons, so matching still runs on whatever scan
      // results exist.
      this.ScanAddons(this._scanWorker);
      this.StatusText = "Checking for updates...";
      if (this.SupportsAddonSync)
      {
        try
        {
          // Pending sync transactions are saved before matching begins. A failure is logged and
          // the scan continues.
          this.SyncProfile.SaveTransactions();
        }
        catch (Exception ex)
        {
          GameInstance<TSelf, TAddon>.Logger.Error(ex, "GameInstance - Failed to save AddonSync transactions", (object) null);
        }
      }
      bool hasChanges = false;
      foreach (CategorySection categorySection in this.Sections)
      {
        bool didUpdate = false;
        // On failure only the didUpdate flag is merged. Auto-sync, backup and auto-update are
        // skipped for that section.
        if (!this.ProcessMatches(categorySection, out didUpdate))
        {
          hasChanges |= didUpdate;
        }
        else
        {
          hasChanges |= didUpdate;
          if (this.SupportsAddonSync && this.SyncProfile != null)
          {
            if (this.SyncProfile.IsReady && this.SyncProfile.PreferenceAutoSync)
            {
              this.StatusText = "Syncing addons...";
              try
              {
                this.SyncProfile.ApplySnapshot();
              }
              catch (Exception ex)
              {
                GameInstance<TSelf, TAddon>.Logger.Error(ex, "GameInstance - Failed to apply AddonSync snapshot", (object) null);
              }
            }
            if (this.SyncProfile.IsReady && this.SyncProfile.PreferenceBackupSavedVariables)
            {
              this.StatusText = "Backing up addon settings...";
              try
              {
                this.SyncProfile.AutoSaveBackup();
              }
              catch (Exception ex)
              {
                GameInstance<TSelf, TAddon>.Logger.Error(ex, "GameInstance - Failed to backup addon settings", (object) null);
              }
            }
          }
          // Auto-update runs once for each section that matched successfully. With several
          // sections, UpdateAll can queue the same addons more than once.
          if (this.PreferenceAutoInstallUpdates)
            this.UpdateAll(true, (IAddonsInstallTaskTracker) null);
        }
      }
      // PostProcessMatches clears the cached scans. Everything that relies on the scan results has
      // to run before this call.
      hasChanges |= this.PostProcessMatches();
      // Runs again after the scan results are cleared. It depends only on the addons' files and
      // paths, not on scans.
      this.ProcessRejectedInstalls();
      foreach (TAddon addon in this.InstalledAddons)
        addon.RefreshLatestFile();
      this.LastRefreshAttempt = DateTime.Now;
      // The instance is saved only when some step reported a change in the addon set or modified
      // flags.
      if (!hasChanges)
        return;
      this.SaveToDisk();
    }

    /// <summary>
    /// Copies the percentage into StatusProgress and passes the original event arguments on to
    /// ScanProgress.
    /// </summary>
    protected void ScanWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
    {
      this.StatusProgress = e.ProgressPercentage;
      EventHandler<ProgressChangedEventArgs> scanProgress = this.ScanProgress;
      if (scanProgress == null)
        return;
      scanProgress((object) this, e);
    }

    protected void DoScanComplete(bool success)
    {
      // LastRefreshAttempt is set again here, so it also moves forward when DoWork threw before
      // setting it.
      this.StatusProgress = 100;
      this.LastRefreshAttempt = DateTime.Now;
      EventHandler<CEventArgs<int>> scanComplete = this.ScanComplete;
      // ScanComplete runs before IsScanning is cleared, so its handlers still see IsScanning and
      // IsBusy as true.
      if (scanComplete != null)
        scanComplete((object) this, new CEventArgs<int>(this.OutOfDateCount));
      // The status text is set to "Scan Complete" and then reset to null right away, so listeners
      // only briefly see the completion text before the default summary returns.
      this.StatusText = "Scan Complete";
      this.IsScanning = false;
      this.StatusText = (string) null;
    }

    protected void ScanAddons(BackgroundWorker worker)
    {
      try
      {
        this.Scanner.ScanAddons(worker);
      }
      catch (Exception ex)
      {
        GameInstance<TSelf, TAddon>.Logger.Error(ex, "CGameInstance - Exception occured during scan!", (object) null);
      }
    }

    protected void ProcessInvalidInstalls()
    {
      // IDs are collected into a list before any removal, so the set being checked does not change
      // while removals happen.
      foreach (int addonId in Enumerable.ToList<int>(Enumerable.Select<TAddon, int>(Enumerable.Where<TAddon>(Enumerable.ToList<TAddon>((IEnumerable<TAddon>) this.InstalledAddonsByID.Values), (Func<TAddon, bool>) (addon => !addon.IsValidInstall())), (Func<TAddon, int>) (addon => addon.ID))))
        this.RemoveAddOn(addonId);
    }

    protected void ProcessWorkingCopies()
    {
      // The working-copy flag is recomputed from each addon's folder on every match pass, so it
      // can be set or cleared.
      foreach (TAddon addon in (IEnumerable<TAddon>) this.InstalledAddonsByID.Values)
        addon.IsWorkingCopy = InstalledAddonExtension.IsWorkingCopy((AddonInstance) addon, addon.FullPath.FullName);
    }

    public void RemoveInvalidScans(Func<ScanResult, bool> predicate)
    {
      // Removes every cached result for which the predicate is true.
      ConcurrentDictionaryExtensions.RemoveAll<string, ScanResult>(this.CachedScanResults, predicate);
    }

    public void ClearScanResults()
    {
      this.CachedScanResults.Clear();
    }

    public ScanResult GetScanResult(string folderPath)
    {
      // The lookup ignores case because the dictionary was built with a case-insensitive comparer.
      // It returns null when the folder is unknown.
      return ConcurrentDictionaryExtensions.GetValueOrDefault<string, ScanResult>(this.CachedScanResults, folderPath);
    }

    public void AddScanResult(ScanResult scanResult)
    {
      if (scanResult == null)
      {
        GameInstance<TSelf, TAddon>.Logger.Warn("Attempt to add a null scan result", (object) null);
      }
      else
      {
        // TryAdd keeps the first result stored for a folder name. A later result for the same
        // folder is ignored until the earlier one is removed or cleared.
        this.CachedScanResults.TryAdd(scanResult.Foldername, scanResult);
      }
    }

    public void RemoveScanResult(string folderPath)
    {
      ConcurrentDictionaryExtensions.TryRemove<string, ScanResult>(this.CachedScanResults, folderPath);
    }

    protected bool ProcessDirtyInstalls()
    {
      bool modifiedChanged = false;
      // Working copies are skipped, so their IsModified flag keeps its previous value.
      foreach (TAddon addon in Enumerable.Where<TAddon>((IEnumerable<TAddon>) this.InstalledAddonsByID.Values, (Func<TAddon, bool>) (p => !p.IsWorkingCopy)))
      {
        bool isModified = addon.IsModified;
        // The flag is cleared and then recomputed. The method reports a change only when the new
        // value differs from the old one for some addon.
        addon.IsModified = false;
        if (addon.ParentAddon.PackageType == GameSectionPackageMapPackageType.DropInCollection || addon.ParentAddon.PackageType == GameSectionPackageMapPackageType.DropInFile)
        {
          string downloadUrl = Path.GetFileName(addon.InstalledFile.DownloadUrl);
          ScanResult valueOrDefault = ConcurrentDictionaryExtensions.GetValueOrDefault<string, ScanResult>(this.CachedScanResults, downloadUrl);
          // For drop-in packages the scan result is keyed by the file name taken from the download
          // URL. A missing entry or a different fingerprint marks the addon as modified.
          if (valueOrDefault == null)
            addon.IsModified = true;
          else if (addon.CurrentFile.PackageFingerprint != valueOrDefault.Fingerprint)
            addon.IsModified = true;
          if (isModified != addon.IsModified)
            modifiedChanged = true;
        }
        else
        {
          foreach (AddonFileModule installedFilesModule in addon.InstalledFile.Modules)
          {
            string moduleName = installedFilesModule.Foldername;
            if (addon.ParentAddon.PackageType == GameSectionPackageMapPackageType.ClientMod)
              moduleName = moduleName.Replace("DratavoMod/", "");
            ScanResult scanResult = ConcurrentDictionaryExtensions.GetValueOrDefault<string, ScanResult>(this.CachedScanResults, moduleName);
            if (scanResult == null)
            {
              addon.IsModified = true;
              // One missing module is enough to mark the addon modified, and the remaining modules
              // are not checked.
              break;
            }
            if (installedFilesModule.Fingerprint != scanResult.Fingerprint)
            {
              // A mismatched fingerprint counts as a modification only when exactly one installed
              // addon owns that folder. A folder shared by several addons is skipped rather than
              // blamed on one of them.
              if (Enumerable.Count<TAddon>((IEnumerable<TAddon>) this.InstalledAddonsByID.Values, (Func<TAddon, bool>) (p => Enumerable.ToList<AddonFileModule>((IEnumerable<AddonFileModule>) p.InstalledFile.Modules).Exists(new Predicate<AddonFileModule>((AddonFileModule q) =>
              {
                return q.Foldername.ToLowerInvariant() == moduleName.ToLowerInvariant();
              })))) != 1)
                continue;
              addon.IsModified = true;
              break;
            }
            // Reached only when the module's fingerprint matched, so the name of the last matching
            // module is kept.
            if (addon.ParentAddon.PackageType == GameSectionPackageMapPackageType.ClientMod)
              addon.ManifestName = moduleName;
          }
          if (isModified != addon.IsModified)
            modifiedChanged = true;
        }
      }
      return modifiedChanged;
    }

    protected List<ScanResult> GetUnmatchedScans(FingerprintMatchResult result)
    {
      // Only successful scans are considered. A folder counts as matched when any module of an
      // exact or partial match has that name, compared case-insensitively.
      return Enumerable.ToList<ScanResult>(Enumerable.Where<ScanResult>((IEnumerable<ScanResult>)this.CachedScanResults.Values, (n => n.Status == ScanResultStatus.Success && (!result.ExactMatches.Exists(p => p.File.Modules.Exists(q => q.Foldername.ToLowerInvariant() == n.Foldername.ToLowerInvariant()))) && !result.PartialMatches.Exists(p => p.File.Modules.Exists(q => q.Foldername.ToLowerInvariant() == n.Foldername.ToLowerInvariant())))));
    }

    protected void UpdatePreviouslyMatched(IEnumerable<FingerprintMatch> exactFingerprintMatches, IEnumerable<FingerprintMatch> partialFingerprintMatches, IEnumerable<FuzzyMatch> fuzzyMatches, IEnumerable<RepositoryMatch> repositoryMatches)
    {
      // The re-check of unmatched installed addons runs at most once every 30 minutes of UTC time.
      // The timestamp is persisted, so the limit also holds across restarts.
      if ((DateTime.UtcNow.Subtract(this._lastPreviousMatchUpdate).TotalMinutes < 30.0))
        return;

      // Addon IDs from all four kinds of match. An installed addon found in none of them is
      // re-checked against the remote cache.
      var matchedAddOns = exactFingerprintMatches.Select(n => n.Id).Union(partialFingerprintMatches.Select(n => n.Id)).Union(fuzzyMatches.Select(n => n.Id)).Union(repositoryMatches.Select(n => n.Id)).ToList<int>();
      var unmatchedAddons = this.InstalledAddonsByID.Values.Where(n => !matchedAddOns.Exists(q => q == n.ID)).ToList<TAddon>();
      if (unmatchedAddons.Count == 0)
      {
        this._lastPreviousMatchUpdate = DateTime.UtcNow;
      }
      else
      {
        // The cache is refreshed only for the unmatched IDs. The boolean passed here differs from
        // the one ProcessMatches passes.
        this.AddonDatabase.UpdateCache(unmatchedAddons.Select(n => n.ID).ToList<int>(), true);
        foreach (TAddon addon in unmatchedAddons)
        {
          BrowsableAddon addonById = this.AddonDatabase.GetAddonById(addon.ID, true);
          // The latest file is refreshed only when the refreshed entry's ParentAddon is a
          // different object from the one the tracked addon holds.
          if ((object) addonById != null && (object) addon.ParentAddon != (object) addonById.ParentAddon)
            addon.RefreshLatestFile();
        }
        this._lastPreviousMatchUpdate = DateTime.UtcNow;
      }
    }

    protected FuzzyMatch[] ProcessFuzzyMatches(List<ScanResult> unmatchedScans, CategorySection categorySection)
    {
      // Candidates are unmatched scans whose folder belongs to no tracked addon, that do not sit
      // in a repository folder, and whose query has expired. Folder names are lower-cased before
      // they are sent.
      var folderFingerprints = unmatchedScans.Where(n => this.InstalledAddonsByID.Values.Count(p => p.InstalledFile.Modules.Exists(q => q.Foldername.ToLowerInvariant() == n.Foldername.ToLowerInvariant())) == 0 && !n.ContainsRepoFolder(categorySection.Directory) && n.IsQueryExpired).Select(n => new FolderFingerprint()
      {
        Foldername = n.Foldername.ToLowerInvariant(),
        Fingerprints = n.IndividualFingerprints
      }).ToList<FolderFingerprint>();
      if (!folderFingerprints.Any<FolderFingerprint>())
        return new FuzzyMatch[0];
      // Any service failure, whether thrown or reported, yields an empty array, so fuzzy matching
      // never stops a scan.
      try
      {
        var fuzzyMatches = AddonServiceClient.Instance.GetFuzzyMatches(this.GameTypeID, folderFingerprints);
        if (fuzzyMatches.Success)
          return fuzzyMatches.Response.ToArray<FuzzyMatch>();
        return new FuzzyMatch[0];
      }
      catch
      {
        return new FuzzyMatch[0];
      }
    }

    protected List<RepositoryMatch> ProcessRepositoryMatches(List<ScanResult> unmatchedScans, CategorySection categorySection)
    {
      // Only unmatched scans inside a repository folder with an expired query are used.
      // ProcessFuzzyMatches takes the other unmatched scans.
      var searchPath = unmatchedScans.Where(n => n.ContainsRepoFolder(categorySection.Directory) && n.IsQueryExpired).ToList<ScanResult>();
      var repositoryMatches = new List<RepositoryMatch>();
      if (searchPath.Count == 0)
        return repositoryMatches;
      var repositoryHints = new List<RepositoryHint>();
      foreach (ScanResult scanResult in searchPath)
      {
        DirectoryInfo repoFolder = scanResult.GetRepoFolder(categorySection.Directory);
        try
        {
          var repositoryHint = RepositoryHelper.GetRepositoryHint(repoFolder);
          if (repositoryHint != null)
            repositoryHints.Add(repositoryHint);
        }
        catch (Exception ex)
        {
          GameInstance<TSelf, TAddon>.Logger.Warn(ex, (string) null, (object) null);
        }
      }
      // One service call is made per hint. A failed or empty response is skipped, so the result
      // holds only the matches that were found.
      foreach (RepositoryHint repositoryHint in repositoryHints)
      {
        try
        {
          var response = AddonServiceClient.Instance.GetRepositoryMatchFromSlug(repositoryHint.GameSlug, repositoryHint.AddonSlug).Response;
          if (response != null)
            repositoryMatches.Add(response);
        }
        catch (Exception ex)
        {
          GameInstance<TSelf, TAddon>.Logger.Warn(ex, (string) null, (object) null);
        }
      }
      return repositoryMatches;
    }

    protected void ProcessRejectedInstalls()
    {
      List<int> rejectedAddonIds = new List<int>();
      foreach (TAddon addon in (IEnumerable<TAddon>)this.InstalledAddonsByID.Values)
      {
        // An addon without an installed file or path is removed as rejected as well, with a log
        // entry only for the legacy-deleted case.
        if (addon.InstalledFile == null || addon.FullPath == null)
        {
          rejectedAddonIds.Add(addon.ID);
        }
        else if (addon.InstalledFile.IsLegacyDeleted())
        {
          GameInstance<TSelf, TAddon>.Logger.Info(string.Format("Detected a rejected install: {0} ({1})", (object) addon.Name, (object) addon.ID), (object) null);
          rejectedAddonIds.Add(addon.ID);
        }
      }
      foreach (int addonId in rejectedAddonIds)
      {
        // A Remove transaction with file ID 0 is saved for each removed addon when sync is
        // supported.
        this.RemoveAddOn(addonId);
        if (this.SupportsAddonSync)
          this.SyncProfile.SaveTransaction(SyncTransactionType.Remove, addonId, 0);
      }
    }

    protected void ProcessMissingInstalls()
    {
      List<int> missingAddonIds = new List<int>();
      IEnumerator<TAddon> enumerator = this.InstalledAddonsByID.Values.GetEnumerator();
      try
      {
        while (enumerator.MoveNext())
        {
          TAddon current = enumerator.Current;
          if (current.InstalledFile == null || current.FullPath == null)
          {
            missingAddonIds.Add(current.ID);
          }
          else
          {
            switch (current.ParentAddon.PackageType)
            {
              case GameSectionPackageMapPackageType.AddOnCollection:
              case GameSectionPackageMapPackageType.WowAddOn:
                // Addons whose modules have no successful scan are treated as missing, unless the
                // installed file has an install script.
                if (!Enumerable.Any<AddonFileModule>((IEnumerable<AddonFileModule>) current.InstalledFile.Modules, (Func<AddonFileModule, bool>) (p =>
                {
                  ScanResult scanResult = this.GetScanResult(p.Foldername);
                  if (scanResult != null)
                    return scanResult.Status == ScanResultStatus.Success;
                  return false;
                })) && !current.InstalledFile.HasInstallScript)
                {
                  missingAddonIds.Add(current.ID);
                  continue;
                }
                continue;
              // Unlike the cases above, a ClientMod addon has no install-script exception. The
              // fixed prefix is stripped from each module name before the lookup.
              case GameSectionPackageMapPackageType.ClientMod:
                if (!Enumerable.Any<AddonFileModule>((IEnumerable<AddonFileModule>) current.InstalledFile.Modules, (Func<AddonFileModule, bool>) (p =>
                {
                  ScanResult scanResult = this.GetScanResult(p.Foldername.Replace("DratavoMod/", ""));
                  if (scanResult != null)
                    return scanResult.Status == ScanResultStatus.Success;
                  return false;
                })))
                {
                  missingAddonIds.Add(current.ID);
                  continue;
                }
                continue;
              // A drop-in file is looked up by its on-disk name in the addon's folder.
              case GameSectionPackageMapPackageType.DropInFile:
                string path1 = Path.GetFileName(current.InstalledFile.FileNameOnDisk);
                string path = Path.Combine(current.FullPath.FullName, path1);
                // A drop-in file also counts as present when it has been renamed with the
                // ".disabled" suffix.
                if (File.Exists(path) || File.Exists(path + ".disabled"))
                  continue;
                missingAddonIds.Add(current.ID);
                continue;
              default:
                // Any other package type checks for a file named after the last segment of the
                // download URL. For example, a URL ending in pack.zip checks FullPath/pack.zip.
                string path2 = Path.GetFileName(current.InstalledFile.DownloadUrl);
                string path3 = Path.Combine(current.FullPath.FullName, path2);
                if (!File.Exists(path3))
                {
                  missingAddonIds.Add(current.ID);
                  continue;
                }
                continue;
            }
          }
        }
      }
      finally
      {
        if (enumerator != null)
          enumerator.Dispose();
      }
      foreach (int addonId in missingAddonIds)
      {
        this.RemoveAddOn(addonId);
        if (this.SupportsAddonSync)
          this.SyncProfile.SaveTransaction(SyncTransactionType.Remove, addonId, 0);
      }
    }

    protected void ProcessIncorrectMatches(List<FingerprintMatch> matches, CategorySection categorySection)
    {
      List<int> incorrectMatchIds = new List<int>();
      string rootPath = categorySection.Directory.FullName;
      // Only sections of type AddOnCollection filter their matches. For any other type every match
      // is kept.
      if (categorySection.PackageType != GameSectionPackageMapPackageType.AddOnCollection)
        return;
      foreach (FingerprintMatch match in matches)
      {
        int presentModules = 0;
        double numAllReq = match.File.Modules.Count;
        double numAll = match.File.Modules.Count;
        // Three or more modules need 75% of them present on disk, rounded half away from zero. For
        // example, 4 modules need 3, and 5 modules need 4 (3.75 rounded). Fewer than 3 modules
        // need all of them.
        if (match.File.Modules.Count >= 3)
        {
          numAllReq = Math.Round(numAll * 0.75, MidpointRounding.AwayFromZero);
        }
        try
        {
          // If counting throws, presentModules keeps the value it had before, so a failure can
          // only lower the count.
          presentModules = match.File.Modules.Count<AddonFileModule>((Func<AddonFileModule, bool>) (p => Directory.Exists(Path.Combine(rootPath, p.Foldername))));
        }
        catch {}
        try
        {
          // Module names are counted both as folders and as files, so a module that exists either
          // way adds to the total.
          presentModules += match.File.Modules.Count<AddonFileModule>((Func<AddonFileModule, bool>) (p => File.Exists(Path.Combine(rootPath, p.Foldername))));
        }
        catch { }
        if ((double) presentModules < numAllReq)
          incorrectMatchIds.Add(match.Id);
      }
      // The list is changed in place, so the caller's FingerprintMatchResult lists shrink as well.
      matches.RemoveAll((Predicate<FingerprintMatch>) (p => incorrectMatchIds.Contains(p.Id)));
    }

    protected FuzzyMatch[] ProcessIncorrectMatches(FuzzyMatch[] matches, FingerprintMatchResult result, CategorySection categorySection)
    {
      List<FuzzyMatch> fuzzyMatchList = new List<FuzzyMatch>((IEnumerable<FuzzyMatch>) matches);
      // Fuzzy matches already covered by an exact or partial fingerprint match are dropped.
      fuzzyMatchList.RemoveAll((Predicate<FuzzyMatch>) (p => result.ExactMatches.Exists((Predicate<FingerprintMatch>) (q => q.Id == p.Id)) || result.PartialMatches.Exists((Predicate<FingerprintMatch>) (q => q.Id == p.Id))));
      List<int> incompleteMatchIds = new List<int>();
      // Presence is checked for every original fuzzy match, including ones already removed above.
      // Removing them again does no harm.
      foreach (FuzzyMatch fuzzyMatch in matches)
      {
        foreach (AddonFileModule module in fuzzyMatch.File.Modules)
        {
          // A fuzzy match whose module folders are not all present in the section is removed.
          if (!Directory.Exists(Path.Combine(categorySection.Directory.FullName, module.Foldername)))
          {
            incompleteMatchIds.Add(fuzzyMatch.Id);
            break;
          }
        }
      }
      fuzzyMatchList.RemoveAll((Predicate<FuzzyMatch>) (p => incompleteMatchIds.Contains(p.Id)));
      return fuzzyMatchList.ToArray();
    }

    protected bool ProcessMatches(CategorySection categorySection, out bool didUpdate)
    {
      didUpdate = false;
      try
      {
        Stopwatch stopwatch = Stopwatch.StartNew();

        // Which fingerprints are sent depends on the section type, as
        // GetSuccessfullyScannedFingerprints explains.
        List<long> matchFingerprints = this.GetSuccessfullyScannedFingerprints(categorySection);
        // An empty scan counts as success. Auto-sync and auto-update still run for the section.
        if (matchFingerprints.Count == 0)
          return true;
        try
        {
          // Missing and rejected installs are removed before the server call. Each step has its
          // own try, so a failure in one does not stop matching.
          this.ProcessMissingInstalls();
        }
        catch (Exception ex)
        {
          GameInstance<TSelf, TAddon>.Logger.Info("Failure to process missing install matches!", (object) new
          {
            exception = (object) ex
          });
        }
        try
        {
          this.ProcessRejectedInstalls();
        }
        catch (Exception ex)
        {
          GameInstance<TSelf, TAddon>.Logger.Info("Failure to process rejeced installs!", (object) new
          {
            exception = (object) ex
          });
        }
        if (matchFingerprints.Count == 0)
          return true;
        // A thrown failure after all retries leaves this method through the outer catch and
        // reports the section as failed.
        ServiceResponse<FingerprintMatchResult> fingerprintsMatches = GameInstance<TSelf, TAddon>.SendFingerprintsMatchRequestWithRetries(matchFingerprints);
        FingerprintMatchResult fingerprintMatchResult = fingerprintsMatches.Success ? fingerprintsMatches.Response : (FingerprintMatchResult) null;
        // Without a built server cache, the matches cannot be trusted, so the section is reported
        // as failed.
        if (fingerprintMatchResult == null || !fingerprintMatchResult.IsCacheBuilt)
        {
          GameInstance<TSelf, TAddon>.Logger.Error("Addon Caches not built. Cannot process matches.", (object) null);
          return false;
        }
        // Incorrect matches are removed before the unmatched scans are computed, so folders from a
        // rejected match become candidates for repository and fuzzy matching.
        this.ProcessIncorrectMatches(fingerprintMatchResult.ExactMatches, categorySection);
        this.ProcessIncorrectMatches(fingerprintMatchResult.PartialMatches, categorySection);
        // Working-copy flags are recomputed before any match is applied, so ProcessMatch sees them
        // when it decides whether to replace an addon.
        this.ProcessWorkingCopies();
        List<ScanResult> unmatchedScans = this.GetUnmatchedScans(fingerprintMatchResult);
        List<RepositoryMatch> repositoryMatchList = this.ProcessRepositoryMatches(unmatchedScans, categorySection);
        FuzzyMatch[] fuzzyMatchArray = this.ProcessFuzzyMatches(unmatchedScans, categorySection);
        fuzzyMatchArray = this.ProcessIncorrectMatches(fuzzyMatchArray, fingerprintMatchResult, categorySection);
        List<int> matchedAddOns = Enumerable.ToList<int>(Enumerable.Select<FingerprintMatch, int>((IEnumerable<FingerprintMatch>) fingerprintMatchResult.ExactMatches, (Func<FingerprintMatch, int>) (n => n.Id)));
        matchedAddOns.AddRange(Enumerable.Select<FingerprintMatch, int>((IEnumerable<FingerprintMatch>) fingerprintMatchResult.PartialMatches, (Func<FingerprintMatch, int>) (n => n.Id)));
        matchedAddOns.AddRange(Enumerable.Select<RepositoryMatch, int>((IEnumerable<RepositoryMatch>) repositoryMatchList, (Func<RepositoryMatch, int>) (n => n.Id)));
        matchedAddOns.AddRange(Enumerable.Select<FuzzyMatch, int>((IEnumerable<FuzzyMatch>) fuzzyMatchArray, (Func<FuzzyMatch, int>) (n => n.Id)));
        // The cache is updated for every matched ID before ProcessMatch, because ProcessMatch
        // looks addons up in the local cache and fails on a miss.
        this.AddonDatabase.UpdateCache((IEnumerable<int>) matchedAddOns, false);
        // Matches are applied in order: repository, exact, partial, fuzzy. A later match for an ID
        // already added in this pass finds it tracked and replaces it only if its file differs.
        foreach (RepositoryMatch repositoryMatch in repositoryMatchList)
          didUpdate = didUpdate | this.ProcessMatch(repositoryMatch.Id, (AddonFile) null, repositoryMatch.LatestFiles, false, true, false);
        foreach (FingerprintMatch fingerprintMatch in fingerprintMatchResult.ExactMatches)
          didUpdate = didUpdate | this.ProcessMatch(fingerprintMatch.Id, fingerprintMatch.File, fingerprintMatch.LatestFiles, false, false, false);
        foreach (FingerprintMatch fingerprintMatch in fingerprintMatchResult.PartialMatches)
        {
          // Partial matches to a legacy-deleted file are skipped, so they do not install rejected
          // content.
          if (!fingerprintMatch.File.IsLegacyDeleted())
            didUpdate = didUpdate | this.ProcessMatch(fingerprintMatch.Id, fingerprintMatch.File, fingerprintMatch.LatestFiles, false, false, false);
        }
        // Fuzzy matches skip sync transactions and are flagged as working copies. Because
        // isFuzzyMatch is true, ProcessMatch never replaces an addon that is already tracked.
        foreach (FuzzyMatch fuzzyMatch in fuzzyMatchArray)
          didUpdate = didUpdate | this.ProcessMatch(fuzzyMatch.Id, fuzzyMatch.File, fuzzyMatch.LatestFiles, true, false, true);
        // Runs after the matches are applied, so addons matched in this pass are not re-checked.
        this.UpdatePreviouslyMatched((IEnumerable<FingerprintMatch>) fingerprintMatchResult.ExactMatches, (IEnumerable<FingerprintMatch>) fingerprintMatchResult.PartialMatches, (IEnumerable<FuzzyMatch>) fuzzyMatchArray, (IEnumerable<RepositoryMatch>) repositoryMatchList);
        try
        {
          foreach (TAddon addon in this.InstalledAddonsByID.Values)
          {
            // Addons without a category section are given the section being processed, so with
            // several sections the first successful pass claims them.
            if (addon.ParentAddon != null && addon.ParentAddon.CategorySection == null)
              addon.ParentAddon.CategorySection = categorySection;
          }
        }
        catch (Exception ex)
        {
          GameInstance<TSelf, TAddon>.Logger.Error(ex, "CGameInstance - Error pairing category section and addon!", (object) null);
        }
        return true;
      }
      catch (Exception ex)
      {
        GameInstance<TSelf, TAddon>.Logger.Info("Failure to process matches!", (object) new
        {
          exception = (object) ex
        });
        return false;
      }
    }

    private static ServiceResponse<FingerprintMatchResult> SendFingerprintsMatchRequestWithRetries(List<long> fingerprints)
    {
      ServiceResponse<FingerprintMatchResult> response = (ServiceResponse<FingerprintMatchResult>) null;
      Retry.Do((Action) (() =>
      {
        // The last response assigned is the one returned to the caller.
        response = AddonServiceClient.Instance.GetFingerprintMatches(fingerprints.ToArray());
        // A non-success response is turned into an exception, so Retry.Do treats it as a failed
        // attempt and waits two seconds before trying again.
        if (!response.Success)
          throw new Exception(string.Format("Failed to get fingerprints: {0}", (object) response.StatusCode));
      }), TimeSpan.FromSeconds(2.0), "GameInst.ProcMatches -> GetFingerprints", 2);
      return response;
    }

    private List<long> GetSuccessfullyScannedFingerprints(CategorySection filterCategorySection)
    {
      List<long> matchFingerprints = new List<long>();
      // WowAddOn and ClientMod sections send every successful scan. All other types send only
      // scans tagged with that section's ID.
      if (filterCategorySection.PackageType != GameSectionPackageMapPackageType.WowAddOn && filterCategorySection.PackageType != GameSectionPackageMapPackageType.ClientMod)
      {
        // For section types other than WowAddOn and ClientMod, only scans tagged with that section
        // are sent. For those two types, every successful scan is sent regardless of section.
        matchFingerprints = Enumerable.ToList<long>(Enumerable.Select<ScanResult, long>(Enumerable.Where<ScanResult>((IEnumerable<ScanResult>)this.CachedScanResults.Values, (n => n.Status == ScanResultStatus.Success && n.SectionID == filterCategorySection.Id)), n => n.Fingerprint));
      }
      else
      {
        foreach (ScanResult scanResult in (IEnumerable<ScanResult>)this.CachedScanResults.Values)
        {
          if (scanResult.Status == ScanResultStatus.Success)
            matchFingerprints.Add(scanResult.Fingerprint);
        }
      }
      return matchFingerprints;
    }

    protected bool PostProcessMatches()
    {
      try
      {
        // The dirty check needs the scan results, so it runs before they are cleared. If it
        // throws, the results stay cached and false is returned.
        bool hasChanges = this.ProcessDirtyInstalls();
        this.UpdatAddonStatus();
        this.ClearScanResults();
        return hasChanges;
      }
      catch (Exception ex)
      {
        GameInstance<TSelf, TAddon>.Logger.Info("Failure post process matches!", (object) new
        {
          exception = (object) ex
        });
      }
      return false;
    }

    private void RemoveInstalledAddonsFingerprints(List<long> fingerprints)
    {
      using (IEnumerator<TAddon> enumerator = this.InstalledAddonsByID.Values.GetEnumerator())
      {
        while (enumerator.MoveNext())
        {
          TAddon addon = enumerator.Current;
          switch (addon.ParentAddon.PackageType)
          {
            case GameSectionPackageMapPackageType.AddOnCollection:
            case GameSectionPackageMapPackageType.WowAddOn:
              addon.InstalledFile.Modules.ForEach((Action<AddonFileModule>) (p =>
              {
                ScanResult scanResult = this.GetScanResult(p.Foldername);
                if (scanResult == null || scanResult.Status != ScanResultStatus.Success)
                  return;
                if (scanResult.Fingerprint == p.Fingerprint)
                {
                  p.InvalidFingerprint = false;
                  fingerprints.Remove(scanResult.Fingerprint);
                  addon.IsModified = false;
                }
                else
                  p.InvalidFingerprint = true;
              }));
              break;
          }
        }
      }
    }

    protected bool ProcessMatch(int addonID, AddonFile installedFile, List<AddonFile> latestFiles, bool ignoreTransaction, bool isWorkingCopy, bool isFuzzyMatch)
    {
      // The addon must already be in the local cache, which ProcessMatches fills beforehand. A
      // miss is logged and returns false.
      BrowsableAddon addonById = this.AddonDatabase.GetAddonById(addonID, true);
      if (addonById == null)
      {
        GameInstance<TSelf, TAddon>.Logger.Error("CGameInstance: Unable to find addon in local cache", (object) new
        {
          addonID = addonID
        });
        return false;
      }
      // Repository matches pass no file, so the latest file is chosen from this instance's
      // preferences.
      if (installedFile == null)
        installedFile = this.GetLatestFile((BaseAddon) addonById, true);
      if (installedFile == null)
      {
        GameInstance<TSelf, TAddon>.Logger.Error("CGameInstance: Unable to install addon. No file exists.", (object) new
        {
          addonID = addonID
        });
        return false;
      }
      // A file built for another flavor is rejected only when its package fingerprint matches a
      // module of an already installed addon. Otherwise the mismatch is allowed.
      if (installedFile.GameVersionFlavor != null && !installedFile.GameVersionFlavor.Equals(this.GameVersionFlavor, StringComparison.InvariantCultureIgnoreCase) && Enumerable.Any<TAddon>((IEnumerable<TAddon>) this.InstalledAddonsByID.Values, (Func<TAddon, bool>) (a => Enumerable.Any<AddonFileModule>((IEnumerable<AddonFileModule>) a.InstalledFile.Modules, (Func<AddonFileModule, bool>) (m => m.Fingerprint == installedFile.PackageFingerprint)))))
      {
        GameInstance<TSelf, TAddon>.Logger.Error("CGameInstance: addon file game flavor '" + installedFile.GameVersionFlavor + "' does not match game instance flavor '" + this.GameVersionFlavor + "'", (object) null);
        return false;
      }
      TAddon addOnById = this.GetAddOnById(addonID);
      // An untracked addon is always added, whatever its ignored or working-copy state, and the
      // result is true when the add succeeded.
      if ((object) addOnById == null)
      {
        TAddon addon = this.ProcessInstalledAddon(addonID, installedFile, ignoreTransaction);
        if ((object) addon == null)
        {
          GameInstance<TSelf, TAddon>.Logger.Error("CGameInstance: Unable to install addon. InstallAddon failed to return an instance.", (object) new
          {
            addonID = addonID
          });
          return false;
        }
        // The working-copy flag is only ever set here, never cleared. ProcessWorkingCopies
        // recomputes it on the next pass.
        if (isWorkingCopy && !addon.IsWorkingCopy)
          addon.IsWorkingCopy = true;
        addon.IsFuzzyMatch = isFuzzyMatch;
        return true;
      }
      // A tracked addon is reprocessed only when it is not ignored, not a working copy and not a
      // fuzzy match, and only when it is missing or its file differs.
      if (!addOnById.Ignored && !addOnById.IsWorkingCopy && !isFuzzyMatch && (!this.IsAddonInstalled(addOnById.ID) || addOnById.IsFileDifferent(installedFile)))
      {
        TAddon addon = this.ProcessInstalledAddon(addonID, installedFile, ignoreTransaction);
        return (object) addon != null;
      }
      // True means the tracked set changed through an add or a replace. That value feeds didUpdate
      // and decides whether the scan saves.
      return false;
    }

    /// <summary>
    /// Removes the addon and any cached scan with its package fingerprint. It deletes no files and
    /// raises no event, and an untracked ID is ignored.
    /// </summary>
    protected void RemoveAddOn(int addonID)
    {
      TAddon addOnById = this.GetAddOnById(addonID);
      if ((object) addOnById == null)
        return;
      if (addOnById.InstalledFile != null)
        ConcurrentDictionaryExtensions.RemoveAll<string, ScanResult>(this.CachedScanResults, (Func<ScanResult, bool>) (p => p.Fingerprint == addOnById.InstalledFile.PackageFingerprint));
      ConcurrentDictionaryExtensions.Remove<int, TAddon>(this.InstalledAddonsByID, addonID);
    }

    protected TAddon UpsertAddOn(TAddon addon)
    {
      bool wasInstalled = this.InstalledAddonsByID.ContainsKey(addon.ID);
      // The new instance always replaces an existing one. AddonLoaded is raised only for IDs that
      // were not present before.
      TAddon storedAddon = this.InstalledAddonsByID.AddOrUpdate(addon.ID, addon, (Func<int, TAddon, TAddon>) ((i, instance) => addon));
      if (!wasInstalled)
      {
        EventHandler<CEventArgs<AddonInstance>> addonLoaded = this.AddonLoaded;
        if (addonLoaded != null)
          addonLoaded((object) this, new CEventArgs<AddonInstance>((AddonInstance) storedAddon));
      }
      // The argument is returned rather than the stored value, although after AddOrUpdate they are
      // the same object.
      return addon;
    }

    public bool IsAddonInstalled(int addonID)
    {
      return this.InstalledAddonsByID.ContainsKey(addonID);
    }

    /// <summary>
    /// True only when the addon is tracked with exactly that installed file ID.
    /// </summary>
    public bool IsAddonInstalled(int addonID, int installedFileID)
    {
      return Enumerable.Any<TAddon>((IEnumerable<TAddon>) this.InstalledAddonsByID.Values, (Func<TAddon, bool>) (a => a.ID == addonID && a.InstalledFile != null && a.InstalledFile.Id == installedFileID));
    }

    /// <summary>
    /// Empties the live store without raising events or touching files. The saved file changes only
    /// on the next save.
    /// </summary>
    public void ClearInstalledAddons()
    {
      this.InstalledAddonsByID.Clear();
    }

    void IGameInstance.ProcessInstalledAddon(AddonInstance addon)
    {
      this.ProcessInstalledAddon(addon);
    }

    public TAddon ProcessInstalledAddon(AddonInstance addon)
    {
      // The cast throws InvalidCastException when the addon is not a TAddon. AddonInstalled is
      // raised for both new and replaced entries.
      TAddon addOn = this.UpsertAddOn((TAddon)addon);
      EventHandler<CEventArgs<AddonInstance>> addonInstalled = this.AddonInstalled;
      if (addonInstalled != null)
        addonInstalled((object) this, new CEventArgs<AddonInstance>((AddonInstance) addOn));
      return addOn;
    }

    void IGameInstance.ProcessInstalledAddon(int addonID, AddonFile file, bool ignoreTransaction)
    {
      this.ProcessInstalledAddon(addonID, file, ignoreTransaction);
    }

    public TAddon ProcessInstalledAddon(int addonID, AddonFile file, bool ignoreTransaction)
    {
      // When a cached scan has the same package fingerprint, the folder name found on disk becomes
      // the file's on-disk name.
      ScanResult result = Enumerable.FirstOrDefault<ScanResult>((IEnumerable<ScanResult>) this.CachedScanResults.Values, (Func<ScanResult, bool>) (s => file.PackageFingerprint == s.Fingerprint));
      if (result != null)
        file.FileNameOnDisk = result.Foldername;
      // The file object passed in is modified, so the caller sees the changed FileNameOnDisk.
      return this.UpsertAddOn(this.CreateAddonInstance(addonID, file));
    }

    public void RemoveAddonsByFilenameOnDisk(string filename)
    {
      // Unlike RemoveAddOn, this leaves cached scans alone and compares on-disk names without
      // regard to case.
      ConcurrentDictionaryExtensions.RemoveAll<int, TAddon>(this.InstalledAddonsByID, (Func<TAddon, bool>) (p =>
      {
        if (p.InstalledFile != null)
          return p.InstalledFile.FileNameOnDisk.Equals(filename, StringComparison.InvariantCultureIgnoreCase);
        return false;
      }));
    }

    public IInstallTask InstallAddOn(int addonID, AddonFile file, bool ignoreTransaction = false)
    {
      // Invalid IDs, addons missing from the database and unknown primary categories throw before
      // any task is created.
      if (addonID <= 0)
        throw new ArgumentOutOfRangeException("invalid addonID");
      BrowsableAddon addonById = this.AddonDatabase.GetAddonById(addonID, true);
      if (addonById == null)
        throw new InvalidOperationException("Unable to retrieve addon from database or service: " + addonID.ToString());
      if (Dratavo.Radium.Addons.CategoryDatabase.Instance.GetById(addonById.PrimaryCategoryId) == null)
        throw new InvalidOperationException("Unable to retrieve category from database: " + addonById.PrimaryCategoryId.ToString());
      IInstallTask addonInstallTask = this.CreateAddonInstallTask((IInstallTask) null, (BaseAddon) addonById, file == null ? new int?() : new int?(file.Id), (DirectoryInfo) null, true, (WebHeaderCollection) null, !ignoreTransaction, new InstallTaskReportsStatusType?(), false);
      // Only a successful install with a returned addon records an Install transaction, using the
      // file ID that was actually installed.
      addonInstallTask.Completed += (InstallTaskCompletedEventHandler) (args =>
      {
        if (args.Reason != InstallTaskCompletionReason.Successful)
          return;
        AddonInstance instance = ((AddonInstallCompletedEventArgs)args.Result).AddonInstance;
        if (instance == null || !this.SupportsAddonSync || ignoreTransaction)
          return;
        this.SyncProfile.SaveTransaction(SyncTransactionType.Install, addonById.ID, instance.InstalledFile.Id);
      });
      // When the task manager is unavailable, the task is not queued and null is returned. The
      // sync completion handler is still attached, but it never runs.
      if (GameInstance<TSelf, TAddon>.InstallTaskManager.IsAvailable)
      {
        GameInstance<TSelf, TAddon>.InstallTaskManager.Enqueue(addonInstallTask);
        return addonInstallTask;
      }
      return (IInstallTask) null;
    }

    public IInstallTask UpdateAddOn(int addonID, AddonFile file, bool suppressTransaction = false)
    {
      // An untracked ID or a null file fails inside the try, so it is logged and yields null
      // instead of throwing.
      TAddon addOnById = this.GetAddOnById(addonID);
      try
      {
        // An update is recorded as a sync transaction only when the file actually changes. The
        // transaction is saved before the task is queued, so it is recorded even if queueing later
        // fails.
        if (this.SupportsAddonSync && !suppressTransaction && addOnById.InstalledFile.Id != file.Id)
          this.SyncProfile.SaveTransaction(SyncTransactionType.Update, addOnById.ID, file.Id);
        IInstallTask task = this.CreateAddonInstallTask((IInstallTask) null, (BaseAddon) addOnById, new int?(file.Id), (DirectoryInfo) null, true, (WebHeaderCollection) null, !suppressTransaction, new InstallTaskReportsStatusType?(), false);
        if (!GameInstance<TSelf, TAddon>.InstallTaskManager.IsAvailable)
          return (IInstallTask) null;
        GameInstance<TSelf, TAddon>.InstallTaskManager.Enqueue(task);
        return task;
      }
      catch (Exception ex)
      {
        GameInstance<TSelf, TAddon>.Logger.Error(ex, "Error occured updating addon during sync transaction", (object) new
        {
          addonID = addonID
        });
        return (IInstallTask) null;
      }
    }

    public IInstallTask CreateAddonInstallTask(
      IInstallTask parent,
      BaseAddon addon,
      int? fileID,
      DirectoryInfo installPath = null,
      bool resetTokenWhenDone = true,
      WebHeaderCollection additionalHeaders = null,
      bool installDependencies = true,
      InstallTaskReportsStatusType? reportsStatus = default(InstallTaskReportsStatusType?),
      bool installDisabled = false)
    {
      IInstallTask installTask = (IInstallTask) null;
      // Every listed package type builds the same task type with the same arguments. Any other
      // package type returns null.
      switch (addon.PackageType)
      {
        case GameSectionPackageMapPackageType.AddOnCollection:
          installTask = (IInstallTask) new AddOnInstallTask<TAddon>(parent, this.Guid, addon, fileID, installPath, resetTokenWhenDone, additionalHeaders, installDependencies, reportsStatus, installDisabled);
          break;
        case GameSectionPackageMapPackageType.WowAddOn:
        case GameSectionPackageMapPackageType.ClientMod:
          installTask = (IInstallTask) new AddOnInstallTask<TAddon>(parent, this.Guid, addon, fileID, installPath, resetTokenWhenDone, additionalHeaders, installDependencies, reportsStatus, installDisabled);
          break;
        case GameSectionPackageMapPackageType.DropInCollection:
        case GameSectionPackageMapPackageType.DropInFile:
        case GameSectionPackageMapPackageType.LoaderMod:
          installTask = (IInstallTask) new AddOnInstallTask<TAddon>(parent, this.Guid, addon, fileID, installPath, resetTokenWhenDone, additionalHeaders, installDependencies, reportsStatus, installDisabled);
          break;
      }
      return installTask;
    }

    public bool UninstallAddon(int addonID, bool suppressTransaction, bool uninstallRequiredDependencies, bool deleteSavedVariables, bool shouldReport = true)
    {
      // The uninstall count is raised for the whole call, including recursive dependency
      // uninstalls. It is lowered in finally, where ConcurrentActionLock can trigger SaveToDisk.
      this.UninstallWriteLock.UninstallTasksUp();
      try
      {
        TAddon addOnById = this.GetAddOnById(addonID);
        if ((object) addOnById == null)
          throw new Exception(string.Format("addon '{0}' doesn't exists", (object) addonID));
        // Files are deleted before the addon leaves the dictionary. If the deletion throws, the
        // addon stays tracked, and the error is logged and rethrown.
        addOnById.DeleteFiles();
        if (deleteSavedVariables)
          addOnById.DeleteSavedVariables();
        this.RemoveAddOn(addonID);
        // Runs after this addon left the dictionary, so reference counts no longer include it.
        this.UninstallAddOnDependencies((AddonInstance) addOnById, suppressTransaction, uninstallRequiredDependencies, deleteSavedVariables);
        if (this.SupportsAddonSync && !suppressTransaction)
          this.SyncProfile.SaveTransaction(SyncTransactionType.Remove, addOnById.ID, 0);
        this.RefreshOutOfDate();
        // InstalledFile is cleared only after dependencies are handled, because
        // UninstallAddOnDependencies reads the dependency list from it.
        addOnById.InstalledFile = (AddonFile) null;
        if (shouldReport)
        {
          EventHandler<CEventArgs<int>> addonUninstalled = this.AddonUninstalled;
          if (addonUninstalled != null)
            addonUninstalled((object) addOnById, new CEventArgs<int>(addOnById.ID));
        }
        return true;
      }
      catch (Exception ex)
      {
        GameInstance<TSelf, TAddon>.Logger.Error(ex, "Error Deleting Addon!", (object) new
        {
          addonID = addonID
        });
        throw ex;
      }
      finally
      {
        this.UninstallWriteLock.UninstallTasksDown();
      }
    }

    protected void UninstallAddOnDependencies(AddonInstance addon, bool fromSync, bool uninstallDependencies, bool deleteSavedVariables)
    {
      AddonFile installedFile = addon.InstalledFile;
      // Nothing happens unless dependency removal was requested and the installed file lists
      // dependencies.
      if (installedFile == null || installedFile.Dependencies == null || (installedFile.Dependencies.Count == 0 || !uninstallDependencies))
        return;
      foreach (AddonFileDependency dependency in installedFile.Dependencies)
      {
        // A dependency is uninstalled only when it is installed, is not the addon itself and has a
        // reference count below 1 among the remaining addons. For drop-in files the acceptability
        // test is skipped.
        if (!DependenciesDecisions.IgnoreUninstallDependency(dependency, addon.GameInstance) && dependency.AddonId != addon.ID && ((addon.ParentAddon.PackageType == GameSectionPackageMapPackageType.DropInFile || dependency.IsAcceptable(installedFile)) && (this.IsAddonInstalled(dependency.AddonId) && this.GetAddOnById(dependency.AddonId) != null && dependency.GetRefCount(this.InstalledAddonsByID.Values) < 1)))
          this.UninstallAddon(dependency.AddonId, fromSync, uninstallDependencies, deleteSavedVariables, false);
      }
    }

    public bool LaunchGame()
    {
      string launcherPath = this.LauncherPath;
      // The && binds tighter than the ||, so an existing directory at the launcher path is
      // launched even when the file check fails.
      if (!string.IsNullOrEmpty(launcherPath) && File.Exists(launcherPath) || Directory.Exists(launcherPath))
      {
        GameInstance<TSelf, TAddon>.Logger.Info("Launching: " + launcherPath, (object) null);
        // The process starts with the install folder as its working directory. A failed start is
        // logged and returns false.
        Process process = new Process();
        process.StartInfo.FileName = launcherPath;
        process.StartInfo.WorkingDirectory = this.InstallPath;
        try
        {
          process.Start();
          return true;
        }
        catch (Exception ex)
        {
          GameInstance<TSelf, TAddon>.Logger.Error(ex, "Failed to launch game.", (object) new
          {
            gameId = this.Game.Id,
            gameDir = this.InstallPath,
            gameLaunch = launcherPath
          });
        }
      }
      return false;
    }

    public AddonInstance[] GetInstalledAddonsBySection(int sectionId)
    {
      // Assumes ParentAddon.CategorySection is set, which ProcessMatches assigns for addons
      // without one.
      return Enumerable.ToArray<TAddon>(Enumerable.Where<TAddon>((IEnumerable<TAddon>) this.InstalledAddons, (Func<TAddon, bool>) (i => i.ParentAddon.CategorySection.Id == sectionId)));
    }

    public string GetBugReportDetails()
    {
      try
      {
        string details = string.Empty;
        // Permissions, validity and enabled state are listed only when false, and counts only when
        // nonzero.
        details = details + "Game Type: " + (this.Game != null ? this.Game.Name : string.Empty) + Environment.NewLine;
        details = details + "Game Label: " + this.Name + Environment.NewLine;
        details = details + "Game Path: " + this.InstallPath + Environment.NewLine;
        if (!this.HasSufficientPermissions)
          details = details + "Has Sufficient Permissions: " + this.HasSufficientPermissions.ToString() + Environment.NewLine;
        if (!this.IsValid)
          details = details + "Is Valid: " + this.IsValid.ToString() + Environment.NewLine;
        if (!this.IsEnabled)
          details = details + "Is Enabled: " + this.IsEnabled.ToString() + Environment.NewLine;
        if (this.CachedScanResults.Values.Count > 0)
          details = details + "Folder Count: " + this.CachedScanResults.Values.Count.ToString() + Environment.NewLine;
        if (this.InstalledAddons.Length != 0)
          details = details + "Addon Count: " + this.InstalledAddons.Length.ToString() + Environment.NewLine;
        return details;
      }
      catch (Exception ex)
      {
        GameInstance<TSelf, TAddon>.Logger.Error(ex, (string) null, (object) null);
        return "Failed to get bug reporting details: " + ex.Message;
      }
    }

    public void SetGameVersionFlavor()
    {
      string gameVersionFlavor = WoWGameVersionFlavorDetection.GetGameVersionFlavor((IGameInstance) this);
      if (!string.IsNullOrEmpty(gameVersionFlavor))
        GameInstance<TSelf, TAddon>.Logger.Info("Detected game instance flavor tag: '" + gameVersionFlavor + "'", (object) null);
      // An empty detection result is also assigned, so it clears a flavor set earlier.
      this.GameVersionFlavor = gameVersionFlavor;
    }

    public void OverrideGameNameWithFlavor()
    {
      if (string.IsNullOrEmpty(this.GameVersionFlavor))
        return;
      string gameFlavor = WoWGameVersionFlavorDetection.GetGameVersionFlavorFriendlyName((IGameInstance) this);
      // The lock on this only serialises renames of this instance. Other instances can still count
      // concurrently.
      lock (this)
      {
        int withFriendlyFlavorCount = this.GetExistingInstancesWithFriendlyFlavorCount(gameFlavor);
        this.SetNameByFlavorAndInstanceCount(gameFlavor, withFriendlyFlavorCount);
      }
    }

    private int GetExistingInstancesWithFriendlyFlavorCount(string friendlyFlavor)
    {
      // The count includes this instance if it is already registered. A newly constructed instance
      // is not registered yet, so two matching instances give a count of 2 and the name "<flavor>
      // 3".
      IGameInstance[] array = Enumerable.ToArray<IGameInstance>((IEnumerable<IGameInstance>)GameInstanceDatabase.Instance.GamesInstances);
      Func<IGameInstance, bool> predicate = p =>
      {
        if (p.GameTypeID != this._gameTypeID || WoWGameVersionFlavorDetection.GetGameVersionFlavorFriendlyName(p) != friendlyFlavor)
          return false;
        return true;
      };
      return Enumerable.Count<IGameInstance>(array, predicate);
    }

    private void SetNameByFlavorAndInstanceCount(string friendlyFlavor, int instancesCount)
    {
      // Writes the field directly, so no Name change notification is sent.
      this._name = friendlyFlavor;
      if (instancesCount < 1)
        return;
      // When matching instances already exist, a count suffix is added. For example, with 1
      // existing instance the name becomes "<flavor> 2".
      this._name = string.Format("{0} {1}", (object) friendlyFlavor, (object) (instancesCount + 1));
    }

    public void RaiseGameInstanceChanged(GameInstancesChangedReason reason, string info = null)
    {
      if (!this.RaisesLagunaEvents)
        return;
      // While BeginChange is active on this thread, reasons are collected and sent once on Dispose
      // instead of being sent immediately.
      if (AggregateNotifications(reason, info))
        return;
      GameInstanceDatabase.Instance.NotifyGameInstanceChanged(this, new GameInstanceChangesInfo(reason, info));
    }

    /// <summary>
    /// Returned by BeginChange and meant for a using block on one thread. Only the scope that
    /// created the thread's entry sends the batch when disposed.
    /// </summary>
    public class GameInstanceChangesNotifyAggregation : IDisposable
    {
      private readonly GameInstance<TSelf, TAddon> _gameInstance;
      private readonly bool _isOuter;
      internal GameInstanceChangesNotifyAggregation(IGameInstance gameInstance)
      {
        _gameInstance = gameInstance as GameInstance<TSelf, TAddon>;
        // StartChanges returns false when this thread already has an entry, which marks the scope
        // as nested.
        _isOuter = _gameInstance?.StartChanges() ?? true;
      }

      public void Dispose()
      {
        // When the instance passed in is not this generic type, _gameInstance is null and Dispose
        // throws. A nested scope leaves the notification to the outer one.
        if (_isOuter)
          _gameInstance.EndChanges();
      }
    }

    internal bool StartChanges()
    {
      // Aggregation is per managed thread. Changes raised on other threads are still notified
      // immediately, and a nested BeginChange on the same thread adds to the outer scope's
      // reasons.
      return _notificationsAggregation.TryAdd(Thread.CurrentThread.ManagedThreadId,
        new GameInstanceChangesInfo());
    }

    /// <summary>
    /// Removes the thread's entry and sends a single notification with every reason collected, but
    /// only when at least one reason was recorded.
    /// </summary>
    internal void EndChanges()
    {
      if(!_notificationsAggregation.TryRemove(Thread.CurrentThread.ManagedThreadId, out var changesInfo))
        return;
      if (changesInfo == null || changesInfo.Reason?.Count == 0)
        return;
      GameInstanceDatabase.Instance.NotifyGameInstanceChanged(this, changesInfo);
    }

    private bool AggregateNotifications(GameInstancesChangedReason reason, string info = null)
    {
      if(!_notificationsAggregation.TryGetValue(
        Thread.CurrentThread.ManagedThreadId,
        out var changesInfo)) return false;
      // The reason is added even when it is already present, and empty info strings are not
      // recorded.
      changesInfo.Reason.Add(reason);
      if(!string.IsNullOrEmpty(info))
        changesInfo.Info.Add(info); 
      return true;
    }

    /// <summary>
    /// Dispose the returned object on the same thread, because the batch is keyed by the calling
    /// thread.
    /// </summary>
    public IDisposable BeginChange()
    {
      return new GameInstanceChangesNotifyAggregation(this);
    }

    protected override Dictionary<string, string[]> PropertyMap
    {
      get
      {
        return GameInstance<TSelf, TAddon>._propertyMap;
      }
    }

    protected override PropertyMapMode PropertyMapMode
    {
      get
      {
        // One-to-many mode lets the single IsActive entry in _propertyMap name a list of dependent
        // properties.
        return PropertyMapMode.OneToMany;
      }
    }
  }
}
