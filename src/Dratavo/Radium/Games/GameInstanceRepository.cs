/*
 * Keeps the in-memory registry of game instances keyed by Guid and ties it to per-type
 * persistence, one-at-a-time update scans and repair of section-folder permissions. Initialize
 * finds concrete IGameInstance classes in assemblies whose names carry the product prefix and
 * calls each one's static RegisterType. It then loads each type from disk through a static
 * LoadInstancesFromDisk and only afterwards enables delayed saves.
 * ValidateInitializationByTypeAsync then runs once per type: it cleans up instances, creates or
 * re-permissions their section folders and queues update scans. Scans are chained, because
 * ProcessQueue starts one smart scan and the ScanComplete handler removes that instance and starts
 * the next. Instance events are forwarded to the optional delegate supplied to Initialize.
 */
using Dratavo.Common;
using Dratavo.Common.IO;
using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Instance;
using Dratavo.Domain.Settings;
using Dratavo.Domain.Settings.Global;
using Dratavo.Logging;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Games.Instance;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading.Tasks;

namespace Dratavo.Radium.Games
{
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class GameInstanceRepository : IGameInstanceRepository
    {
        /// <summary>
        /// Receives detection, change, scan and addon notifications; it stays null unless
        /// Initialize is given one, and every forward uses ?. so a missing delegate just drops the
        /// notification.
        /// </summary>
        private IGameInstanceDatabaseDelegate _delegate;
        /// <summary>
        /// Startup priority taken from PrioritySettings: GetInstanceToScan prefers this exact
        /// instance, then any instance with _startupGameId as its game type.
        /// </summary>
        private Guid _startupGameInstanceId;
        private int _startupGameId;
        /// <summary>
        /// Set only at the end of Initialize; while false, SafeSaveToDiskAsync ignores requests and
        /// QueueSaveToDisk writes synchronously instead.
        /// </summary>
        private bool _initilized;
        /// <summary>
        /// Volatile because Shutdown may set it on one thread while QueueSaveToDisk reads it on
        /// another; once true, saves bypass the scheduler.
        /// </summary>
        private volatile bool _isShuttingDown;
        /// <summary>
        /// Coalesces save requests per type and later calls SaveTypeToDisk; SafeSaveToDisk cancels
        /// it before a full synchronous save.
        /// </summary>
        private readonly GameInstanceSaveScheduler _saveScheduler;
        /// <summary>
        /// Result of RegisterGameInstanceTypes; stays null until Initialize runs, so
        /// ValidateInitializationByTypeAsync must not be called before Initialize.
        /// </summary>
        private Type[] _types;

        /// <summary>
        /// Maps each game type ID to the factory CreateForGame uses; TryAdd means the first
        /// registration of an ID wins and later ones are ignored.
        /// </summary>
        private readonly ConcurrentDictionary<int, CreateGameInstanceDelegate> _gameInstanceFactories = new ConcurrentDictionary<int, CreateGameInstanceDelegate>();
        /// <summary>
        /// Keyed by FullName; SaveToDisk and LoadFromDisk go over these values to reach each type's
        /// static persistence methods.
        /// </summary>
        private readonly ConcurrentDictionary<string, Type> _gameInstanceTypes = new ConcurrentDictionary<string, Type>();
        private readonly ConcurrentDictionary<Guid, IGameInstance> _gameInstances = new ConcurrentDictionary<Guid, IGameInstance>();
        /// <summary>
        /// Per-type scan queues; the typeof(object) key holds a queue covering every instance type,
        /// filled when CheckForUpdates gets a null type.
        /// </summary>
        private readonly ConcurrentDictionary<Type, List<IGameInstance>> _updateCheckQueues = new ConcurrentDictionary<Type, List<IGameInstance>>();
        /// <summary>
        /// True while a scan chain runs for that key, so a second CheckForUpdates for the same key
        /// returns at once; ProcessQueue resets it when nothing is left to scan.
        /// </summary>
        private readonly ConcurrentDictionary<Type, bool> _isChecking = new ConcurrentDictionary<Type, bool>();
        private readonly object _isInitializedValidatedLock = new object();
        /// <summary>
        /// Guards Initialize(Type) so each type's static state is loaded once; Shutdown clears it.
        /// </summary>
        private readonly ConcurrentDictionary<Type, bool> _isInitialized = new ConcurrentDictionary<Type, bool>();
        /// <summary>
        /// Once-per-type guard for ValidateInitializationAsync, read and written under
        /// _isInitializedValidatedLock; Shutdown does not clear it.
        /// </summary>
        private readonly ConcurrentDictionary<Type, bool> _isInitializedValidated = new ConcurrentDictionary<Type, bool>();

        private readonly ILogger _logger;
        private readonly Lazy<IGameInstanceScanService> _gameInstanceScanService;
        private readonly ISettingsRepository _settingsRepository;
        public ConcurrentDictionary<Guid, IGameInstance> Collection => _gameInstances;

        /// <summary>
        /// Built fresh from the live dictionary on each enumeration; instances marked invalid by
        /// CheckFileSystem drop out of it.
        /// </summary>
        public IEnumerable<IGameInstance> EnabledGamesInstances => _gameInstances.Values.Where(p => p.IsValid && p.IsEnabled).OrderBy(p => p.Name);
        public int Count => _gameInstances.Count;

        public GameInstanceRepository(ILogger logger, 
            Lazy<IGameInstanceScanService> gameInstanceScanService, ISettingsRepository settingsRepository)
        {
            _logger = logger;
            _gameInstanceScanService = gameInstanceScanService;
            _settingsRepository = settingsRepository;
            // Saves requested through the scheduler end up in SaveTypeToDisk for the requested
            // type.
            _saveScheduler = new GameInstanceSaveScheduler(SaveTypeToDisk, 2000);
        }

        public void RegisterGameType(Type gameInstanceType, CreateGameInstanceDelegate method, params int[] gameTypeIDs)
        {
            // The same factory is registered under every listed ID, so one class can serve several
            // game types.
            foreach (int gameTypeId in gameTypeIDs)
            {
                _gameInstanceFactories.TryAdd(gameTypeId, method);
            }
            _gameInstanceTypes.TryAdd(gameInstanceType.FullName, gameInstanceType);
        }

        /// <summary>
        /// Returns null when no factory is registered for the ID; otherwise the new instance is
        /// stored, queued for saving and announced.
        /// </summary>
        public IGameInstance CreateForGame(int gameTypeID, string name, string installPath)
        {
            CreateGameInstanceDelegate method;
            if (!_gameInstanceFactories.TryGetValue(gameTypeID, out method))
            {
                _logger.Warn("No game instance factory method found for game: " + gameTypeID);
                return null; // null means not available
            }

            // AddGameInstance may skip storing this instance if its Guid or install path is
            // already present, yet the instance is still returned to the caller.
            IGameInstance gameInstance = method(gameTypeID, name, installPath);
            AddGameInstance(gameInstance, true, true);
            return gameInstance;
        }

        public Type[] RegisterGameInstanceTypes()
        {
            List<Type> types = new List<Type>();

            // Gets all types from all assemblies then finds every type that implements IGameInstance
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => a.FullName.StartsWith("Dratavo")))
            {
                // Each assembly is handled on its own, so one that fails to load only loses its
                // own types and the others are still scanned.
                try
                {
                    IEnumerable<Type> definedTypes = assembly.GetTypes().Where(IsGameInstance);
                    types.AddRange(definedTypes);
                }
                catch (ReflectionTypeLoadException ex)
                {
                    // ReflectionTypeLoadException still carries the types that did load; the
                    // failed entries are null, and IsGameInstance returns false for them.
                    _logger.Error(ex, "Type load failure in " + assembly.FullName, ex.LoaderExceptions);

                    try
                    {
                        types.AddRange(ex.Types.Where(IsGameInstance));
                    }
                    catch (Exception x)
                    {
                        _logger.Error(x);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                }
            }

            // Finds the static RegisterType method of every IGameInstance to call
            foreach (Type gameType in types)
            {
                // Every discovered class must expose a public static RegisterType; Invoke with
                // null arguments also means it must take no parameters.
                MethodInfo typeRegister = gameType.GetMethod("RegisterType", BindingFlags.Public | BindingFlags.Static);

                if (typeRegister == null)
                {
                    _logger.Error("A static RegisterType method was not found for Type: '" + gameType.FullName + "'");

                    // The throw stops registration of the remaining types and propagates out of
                    // Initialize, so later types are never loaded.
                    throw new RegisterGameInstanceException("RegisterType static method was not found for Type '" + gameType.FullName + "'");
                }

                typeRegister.Invoke(null, null);

                _logger.Info("Found RegisterType on Type: '" + gameType.FullName + "'");
            }

            return types.ToArray();
        }

        public IGameInstance GetByGuid(Guid guid)
        {
            IGameInstance value;
            return _gameInstances.TryGetValue(guid, out value) ? value : null;
        }

        /// <summary>
        /// Unlike TryGet, both overloads throw: InvalidGameInstanceIdException for a malformed
        /// string and GameInstanceNotFoundException for an unknown Guid.
        /// </summary>
        public IGameInstance Get(string id)
        {
            Guid guid;

            if (!Guid.TryParse(id, out guid))
            {
                _logger.Error("Invalid game instance id " + id);
                throw new InvalidGameInstanceIdException(id);
            }

            return Get(guid);
        }

        public IGameInstance Get(Guid id)
        {
            IGameInstance instance;

            if (!_gameInstances.TryGetValue(id, out instance))
            {
                _logger.Error($"Game instance {id} was not found in the database");
                throw new GameInstanceNotFoundException(id.ToString());
            }

            // The dictionary accepts null values, so a stored null entry is reported separately
            // from a missing key.
            if (instance == null)
            {
                _logger.Error($"Game instance {id} is null in the database");
                throw new GameInstanceException($"Game instance {id} is null");
            }

            return instance;
        }

        /// <summary>
        /// Get still throws when the id is bad or unknown; a stored instance of a different class
        /// yields null here instead.
        /// </summary>
        public TGameInstance Get<TGameInstance>(string id) where TGameInstance : class, IGameInstance
        {
            return Get(id) as TGameInstance;
        }

        public bool TryGet(Guid guid, out IGameInstance result)
        {
            return _gameInstances.TryGetValue(guid, out result);
        }

        /// <summary>
        /// Returns false for a malformed id, an unknown Guid or an instance that is not a
        /// TGameInstance, and never throws for these.
        /// </summary>
        public bool TryGet<TGameInstance>(string id, out TGameInstance result) where TGameInstance : class, IGameInstance
        {
            Guid guid;
            IGameInstance instance;
            if (Guid.TryParse(id, out guid) && _gameInstances.TryGetValue(guid, out instance))
            {
                TGameInstance valid = instance as TGameInstance;
                if (valid != null)
                {
                    result = valid;
                    return true;
                }
            }
            result = default(TGameInstance);
            return false;
        }

        /// <summary>
        /// Deferred query over the live dictionary; it is evaluated each time the caller enumerates
        /// it.
        /// </summary>
        public IEnumerable<IGameInstance> GetByGameId(GameId gameId)
        {
            return _gameInstances.Values.Where(i => i.GameTypeID == (int)gameId);
        }

        public IEnumerable<IGameInstance> GetAll()
        {
            return _gameInstances.Values;
        }

        /// <summary>
        /// Materialized with ToArray, so later additions or removals do not change the returned
        /// sequence.
        /// </summary>
        public IEnumerable<T> GetAllOfType<T>() where T : IGameInstance
        {
            return _gameInstances.Values.OfType<T>().ToArray();
        }

        /// <summary>
        /// Output keeps the input order, and repeated ids give repeated instances; malformed ids
        /// are logged and unknown ids are skipped silently.
        /// </summary>
        public IEnumerable<IGameInstance> GetIfExists(IEnumerable<string> ids)
        {
            List<IGameInstance> validGameInstances = new List<IGameInstance>();
            foreach (string id in ids)
            {
                Guid guid;

                if (!Guid.TryParse(id, out guid))
                {
                    _logger.Error("Invalid game instance id " + id);
                    continue;
                }

                IGameInstance instance;
                if (!_gameInstances.TryGetValue(guid, out instance))
                {
                    continue;
                }

                validGameInstances.Add(instance);
            }

            return validGameInstances;
        }

        public bool Exists(string id)
        {
            // Guid.Parse throws FormatException on a malformed id rather than returning false.
            return _gameInstances.ContainsKey(Guid.Parse(id));
        }

        public bool Remove(Guid id)
        {
            return RemoveGameInstance(id, true);
        }

        public void AddGameInstance(IGameInstance instance, bool saveToDisk = true, bool publishDetectedEvent = true)
        {
            // A duplicate Guid or an identical InstallPath string ends the call early with no save
            // and no detected event; the comparison is exact, unlike the normalized,
            // case-insensitive match in GetGameInstanceByInstallPath.
            if (_gameInstances.ContainsKey(instance.Guid) || _gameInstances.Values.Any(i => i.InstallPath == instance.InstallPath)) return;

            if (_gameInstances.TryAdd(instance.Guid, instance))
            {
                // Removing the handler before adding it leaves exactly one subscription even if
                // the instance was already wired, so events are not forwarded twice.
                instance.ScanComplete -= Instance_ScanComplete;
                instance.ScanComplete += Instance_ScanComplete;

                instance.ScanStarted -= Instance_ScanStarted;
                instance.ScanStarted += Instance_ScanStarted;

                instance.AddonLoaded -= Instance_AddonLoaded;
                instance.AddonLoaded += Instance_AddonLoaded;

                instance.AddonUninstalled -= Instance_AddonUninstalled;
                instance.AddonUninstalled += Instance_AddonUninstalled;
            }

            // Before Initialize completes this request is dropped by SafeSaveToDiskAsync, so
            // instances added while loading do not trigger saves.
            if (saveToDisk)
            {
                SafeSaveToDiskAsync(instance.GetType());
            }

            if (publishDetectedEvent)
            {
                _delegate?.OnGameInstanceDetected(instance);
            }
        }

        public bool ReplaceGameInstance(Guid guid, IGameInstance instance)
        {
            _logger.Info($"Replacing Game Instance ID - {guid}");

            // The old entry is removed without saving, and the add saves once for the new
            // instance's type; if the Guid is the same, removing first frees the key.
            bool wasRemoved = RemoveGameInstance(guid, false);
            AddGameInstance(instance, true, true);

            return wasRemoved;
        }

        /// <summary>
        /// Synchronous and runs over every registered type; each type's failure is logged by
        /// SaveTypeToDisk and the loop continues.
        /// </summary>
        public void SaveToDisk()
        {
            foreach (Type type in _gameInstanceTypes.Values)
            {
                SaveTypeToDisk(type);
            }
        }

        /// <summary>
        /// Requests a delayed save, coalesced per type.
        /// </summary>
        public void QueueSaveToDisk(Type gameInstanceType)
        {
            // A save before initialization or during shutdown cannot rely on the scheduler running
            // later, so it is written immediately.
            if (!_initilized || _isShuttingDown)
            {
                SaveTypeToDisk(gameInstanceType);
                return;
            }

            SafeSaveToDiskAsync(gameInstanceType);
        }

        private void SaveTypeToDisk(Type type)
        {
            try
            {
                // FlattenHierarchy lets a public static SaveInstancesToDisk declared on a base
                // class be found through the derived type.
                MethodInfo saveToDisk = type.GetMethod("SaveInstancesToDisk", BindingFlags.FlattenHierarchy | BindingFlags.Static | BindingFlags.Public);

                if (saveToDisk == null)
                {
                    _logger.Error("Unable to find SaveInstancesToDisk on type: " + type.FullName);
                    return;
                }

                saveToDisk.Invoke(null, null);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to save game instances for: " + type.FullName);
            }
        }

        /// <summary>
        /// The order matters: the delegate and priority must be set before loading, and _initilized
        /// is set last so that loading does not queue saves.
        /// </summary>
        public void Initialize(PrioritySettings settings, IGameInstanceDatabaseDelegate gameInstanceDatabaseDelegate = null)
        {
            _delegate = gameInstanceDatabaseDelegate;
            InitializePrioritySettings(settings);

            // Throws RegisterGameInstanceException if any type lacks RegisterType, which leaves
            // _initilized false.
            _types = RegisterGameInstanceTypes();

            foreach (Type type in _types)
            {
                Initialize(type);
            }

            _initilized = true;
        }

        /// <summary>
        /// A type that was not returned by RegisterGameInstanceTypes is only logged; a registered
        /// type is validated at most once.
        /// </summary>
        public async Task ValidateInitializationByTypeAsync(Type type, bool skipUpdateCheck = false)
        {
            if (_types.Any(i => i == type))
            {
                await ValidateInitializationAsync(type, skipUpdateCheck);
            }
            else
            {
                _logger.Error("Couldn't find type registered in game instance database!", type);
            }
        }

        /// <summary>
        /// Both sides are normalized and compared ignoring case, so differently written paths to
        /// the same folder match; any exception yields null.
        /// </summary>
        public IGameInstance GetGameInstanceByInstallPath(string path)
        {
            try
            {
                path = FileUtility.GetNormalizedPath(path);
                return _gameInstances.Values.FirstOrDefault(i => FileUtility.GetNormalizedPath(i.InstallPath).Equals(path, StringComparison.InvariantCultureIgnoreCase));
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// The flag is set before the final save so that any QueueSaveToDisk call arriving
        /// afterwards writes synchronously.
        /// </summary>
        public void Shutdown()
        {
            _logger.Info("Shutdown game instances.");

            _isShuttingDown = true;

            SafeSaveToDisk();
            // Clearing the guard lets Initialize(Type) load a type again later.
            _isInitialized?.Clear();
        }

        public void CheckForUpdates(Type type = null, bool isInitializationCheck = false)
        {
            // The typeof(object) key stands for all instance types, and its queue is separate from
            // the per-type queues.
            if (type == null) // Queue for all Game Instance types
                type = typeof(object);

            // A chain already running for this key keeps its queue; the new call adds nothing.
            if (_isChecking.GetOrAdd(type, false)) return;

            _isChecking[type] = true;

            List<IGameInstance> queue = _updateCheckQueues.GetOrAdd(type, new List<IGameInstance>());

            foreach (IGameInstance gameInstance in EnabledGamesInstances.OfType(type))
            {
                if (isInitializationCheck)
                {
                    // Only an explicit false skips an instance; missing game settings or a null
                    // flag leave it queued. For example, settings with ShouldAutoScanGameInstance
                    // false drop that game during the initialization check, but a manual check
                    // still queues it.
                    bool? autoScanEnabled = _settingsRepository.GetGameSettings(gameInstance.GameTypeID)?.ShouldAutoScanGameInstance;

                    if (autoScanEnabled is false)
                        continue;
                }

                queue.Add(gameInstance);
            }

            try
            {
                // Starts at most one scan; the rest continue from Instance_ScanComplete as each
                // scan finishes.
                ProcessQueue(type);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "CGameInstanceDatabase - ProcessQueue Failed!");
            }
        }

        /// <summary>
        /// Queues only enabled instances whose sync profile has PreferenceEnabled set; a null type,
        /// or a chain already running for it, ends the call.
        /// </summary>
        public void CheckForUpdatesAfterProfileSync(Type type)
        {
            if (type == null || _isChecking.GetOrAdd(type, false))
                return;


            foreach (IGameInstance gameInstance in EnabledGamesInstances.OfType(type))
            {
                if (gameInstance.SyncProfile?.PreferenceEnabled ?? false)
                {
                    _updateCheckQueues.GetOrAdd(type, new List<IGameInstance>()).Add(gameInstance);
                }
            }

            try
            {
                ProcessQueue(type);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "CGameInstanceDatabase - ProcessQueue Failed!");
            }
        }

        /// <summary>
        /// Awaits each profile in turn; an exception from one stops the loop, so later profiles are
        /// not saved.
        /// </summary>
        public async Task SaveSyncTransactionsAsync()
        {
            foreach (IGameInstance gameInstance in EnabledGamesInstances)
            {
                if (gameInstance.SyncProfile != null)
                {
                    await gameInstance.SyncProfile.SaveTransactionsAsync();
                }
            }
        }

        public void NotifyGameInstanceChanged(IGameInstance gameInstance, GameInstanceChangesInfo changes)
        {
            // A null changes object, or null Reason or Info, are passed on to the delegate as null
            // arrays.
            _delegate?.OnGameInstanceChanged(gameInstance, changes?.Reason?.ToArray(), changes?.Info?
                .ToArray());
        }

        #region Private

        /// <summary>
        /// Detaches the instance's event handlers so that a removed instance no longer forwards
        /// scan or addon events.
        /// </summary>
        private bool RemoveGameInstance(Guid guid, bool saveToDisk = true)
        {
            IGameInstance instance;
            _gameInstances.TryGetValue(guid, out instance);

            if (instance != null)
            {
                _logger.Info($"Removing Game Instance ID - {guid}");
            }
            else
            {
                _logger.Info($"Removing Game Instance ID - {guid}");
            }

            bool wasRemoved = _gameInstances.TryRemove(guid, out instance);

            if (wasRemoved && instance != null)
            {
                instance.AddonLoaded -= Instance_AddonLoaded;
                instance.ScanComplete -= Instance_ScanComplete;
                instance.ScanStarted -= Instance_ScanStarted;
            }

            // Saves the type of the instance actually removed, and only when something was
            // removed.
            if (saveToDisk && wasRemoved)
            {
                SafeSaveToDiskAsync(instance.GetType());
            }

            return wasRemoved;
        }

        /// <summary>
        /// With soleType set, only the matching registered type is loaded; a failure is logged and
        /// not rethrown.
        /// </summary>
        private void LoadFromDisk(Type soleType = null)
        {
            try
            {
                foreach (Type type in _gameInstanceTypes.Values)
                {
                    if (soleType == null || soleType == type)
                    {
                        try
                        {
                            MethodInfo loadFromDisk = type.GetMethod("LoadInstancesFromDisk", BindingFlags.FlattenHierarchy | BindingFlags.Static | BindingFlags.Public);

                            if (loadFromDisk == null)
                            {
                                _logger.Error("Unable to find LoadInstancesFromDisk on type: " + type.FullName);
                                return;
                            }

                            loadFromDisk.Invoke(null, null);
                        }
                        catch (Exception ex)
                        {
                            _logger.Error(ex, "Failed to save game instances for: " + type.FullName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to save game instance database");
            }
        }

        /// <summary>
        /// Resets the type's scan queue before loading, so any earlier queued entries for that type
        /// are discarded.
        /// </summary>
        private void Initialize(Type type)
        {
            //We only need to initialize once. Game Instance fields are static, so it was being called several times overriding the current state.
            bool initialized;
            if (_isInitialized.TryGetValue(type, out initialized) && initialized) return;

            _logger.Info($"Initializing game instance of type {type}");
            _updateCheckQueues[type] = new List<IGameInstance>();
            _isInitialized[type] = true;
            LoadFromDisk(type);
        }

        private void InitializePrioritySettings(PrioritySettings settings)
        {
            // Null settings leave both priority fields as they were.
            if (settings == null) return;

            // TryParse is used so a malformed startup Guid is ignored instead of throwing.
            if (!string.IsNullOrWhiteSpace(settings.Guid)) Guid.TryParse(settings.Guid, out _startupGameInstanceId);

            _startupGameId = settings.GameID;
        }

        private async Task<bool> ValidateInitializationAsync(Type type, bool skipUpdateCheck = false)
        {
            // The check and the set happen under one lock, so only one concurrent caller per type
            // goes on; the flag is set before the work, so a failed run is not retried.
            lock (_isInitializedValidatedLock)
            {
                bool isValidated;
                if (_isInitializedValidated.TryGetValue(type, out isValidated) && isValidated) return false;
                _isInitializedValidated[type] = true;
            }

            // Each stage has its own try/catch, so a cleanup failure still lets the file system
            // check and update scan run.
            try
            {
                await CleanupInstancesAsync(type);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to cleanup instances!");
            }

            try
            {
                CheckFileSystem(type);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "CGameInstanceDatabase - Unable to check file system");
            }

            try
            {
                if (!skipUpdateCheck)
                {
                    CheckForUpdates(type, true);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to CheckForUpdates.");
            }

            return true;
        }

        /// <summary>
        /// Awaits each cleanup in turn and uses all stored instances, not only enabled ones.
        /// </summary>
        private async Task CleanupInstancesAsync(Type type)
        {
            foreach (IGameInstance gameInstance in _gameInstances.Values.OfType(type))
            {
                await gameInstance.CleanupAsync();
            }
        }

        /// <summary>
        /// This code validates the section directories of game instances, ensures they exist, and fixes permissions if needed. 
        /// </summary>
        private void CheckFileSystem(Type type)
        {
            // An instance can appear here once for each section lacking access; it is then reset
            // repeatedly, which has the same result.
            List<IGameInstance> gisToReset = new List<IGameInstance>();

            foreach (IGameInstance gameInstance in EnabledGamesInstances.OfType(type))
            {
                // Instances whose install folder is missing are skipped entirely, so their section
                // folders are neither created nor checked.
                if (!Directory.Exists(gameInstance.InstallPath)) continue;

                foreach (CategorySection categorySection in gameInstance.Sections)
                {
                    DirectoryInfo directoryInfo = categorySection.Directory;
                    if (directoryInfo == null) continue;

                    if (!directoryInfo.Exists)
                    {
                        try
                        {
                            directoryInfo.Create();
                        }
                        catch
                        {
                            // Marking the instance invalid drops it from EnabledGamesInstances and
                            // so from later scans; its other sections are still checked.
                            gameInstance.IsValid = false;
                            continue;
                        }
                    }

                    if (!HasSufficientAccess(directoryInfo))
                    {
                        gisToReset.Add(gameInstance);
                    }
                }
            }

            // Every section of a flagged instance is reset, not only the failing one; a null
            // Directory makes SetAccessLevel throw inside ResetAccessLevel, which returns false.
            if (gisToReset.Count != 0)
            {
                // reset access on every section of the instances lacking sufficient access
                foreach (IGameInstance gameInstance in gisToReset)
                {
                    foreach (CategorySection categorySection in gameInstance.Sections)
                    {
                        DirectoryInfo directoryInfo = categorySection.Directory;
                        ResetAccessLevel(directoryInfo);
                    }
                }
            }
        }

        /// <summary>
        /// SetAccessRule replaces existing rules for the same identity with one Allow Full Control
        /// rule inherited by files and subfolders.
        /// </summary>
        private void SetAccessLevel(DirectoryInfo directoryInfo, string identity)
        {
            DirectorySecurity directorySecurity = directoryInfo.GetAccessControl();
            FileSystemAccessRule accessRule = new FileSystemAccessRule(identity, FileSystemRights.FullControl, InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow);
            directorySecurity.SetAccessRule(accessRule);
            directoryInfo.SetAccessControl(directorySecurity);
        }

        /// <summary>
        /// Returns true once one identity was granted access; callers here ignore the result.
        /// </summary>
        private bool ResetAccessLevel(DirectoryInfo directoryInfo)
        {
            try
            {
                // Try with Users, which should work in ENU Windows version, and likely Hebrew
                SetAccessLevel(directoryInfo, "Users");
                return true;
            }
            catch (IdentityNotMappedException)
            {
                // If it fails try again with current logged on user
                try
                {
                    // IdentityNotMappedException means the name "Users" could not be resolved, so
                    // the current Windows user's own account name is tried instead.
                    SetAccessLevel(directoryInfo, WindowsIdentity.GetCurrent().Name);
                    return true;
                }
                catch
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Names are upper-cased so that HasSufficientAccess can match them without regard to case.
        /// </summary>
        private List<string> GetUserGroupMembership()
        {
            List<string> groups = new List<string>();   // stores the user's groups

            try
            {
                // gets the group security identifier for each group user belongs to and 
                // invoke the translate method to get the group name
                foreach (IdentityReference group in WindowsIdentity.GetCurrent().Groups)
                {
                    string name = @group.Translate(typeof(NTAccount)).ToString();
                    groups.Add(name.ToUpper());
                }

                return groups;
            }
            catch
            {
                // A translation failure returns the groups collected up to that point, so the list
                // may be partial.
                return groups;
            }
        }

        /// <summary>
        /// Returns true only when a rule for one of the user's groups, or for a Users account,
        /// holds every Full Control bit; any exception gives false, which leads to a reset.
        /// </summary>
        private bool HasSufficientAccess(DirectoryInfo directoryInfo)
        {
            try
            {
                // Inherited rules are included, so access granted on a parent folder counts.
                AuthorizationRuleCollection authorizationRuleCollection = directoryInfo.GetAccessControl().GetAccessRules(true, true, typeof(NTAccount));

                List<string> usersGroups = GetUserGroupMembership();

                foreach (AuthorizationRule authorizationRule in authorizationRuleCollection)
                {
                    // Silly check because Hebrew Windows (and possibly others) has an SID for Users
                    string rule = authorizationRule.IdentityReference.Value.ToLowerInvariant();

                    // check if the user is under the group principal
                    if (usersGroups.Contains(authorizationRule.IdentityReference.Value.ToUpper()) || rule.StartsWith("users") || rule.EndsWith("\\users"))
                    {
                        if ((((FileSystemAccessRule)authorizationRule).FileSystemRights & FileSystemRights.FullControl) == FileSystemRights.FullControl)
                        {
                            return true;
                        }
                    }
                }
            }
            catch
            {
                // Ignore exceptions, just return false
            }

            return false;
        }

        /// <summary>
        /// A key with no queue returns without touching _isChecking.
        /// </summary>
        private void ProcessQueue(Type type)
        {
            List<IGameInstance> queue;
            if (!_updateCheckQueues.TryGetValue(type, out queue))
            {
                return;
            }

            IGameInstance instance = GetInstanceToScan(type, queue);

            if (instance == null)
            {
                // Nothing left in a None scan state ends the chain, so a later CheckForUpdates for
                // this key can start again.
                _isChecking[type] = false;
                return;
            }

            // The scan is started without being awaited; the chain continues when the instance
            // raises ScanComplete.
            _gameInstanceScanService.Value.RunSmartScanAsync(instance.Guid, null);
        }

        /// <summary>
        /// Example: with queue [A scanning, B of game 5 idle, C of game 7 idle], startup Guid A and
        /// startup game 5, the Guid match fails because A is scanning, so B is returned.
        /// </summary>
        private IGameInstance GetInstanceToScan(Type type, List<IGameInstance> queue)
        {
            IGameInstance instance = null;

            //Startup priority does not apply to minecraft instances
            if (!type.Name.Equals("MinecraftGameInstance"))
            {
                // Copied into locals for the lambdas that follow.
                Guid priorityGuid = _startupGameInstanceId;
                int priorityGameId = _startupGameId;

                // Priority order is the exact startup instance Guid first, then any instance of
                // the startup game id, then the first entry not scanning. Only instances with ScanStatus None are picked,
                // so one already scanning is never started twice.
                instance = queue.Find(p => p.Guid.Equals(priorityGuid) && p.ScanStatus == GameInstanceScanStatus.None);
                instance = instance ?? queue.FirstOrDefault(p => p.GameTypeID == priorityGameId && p.ScanStatus == GameInstanceScanStatus.None);
            }

            if (instance == null)
            {
                // For the excluded type name this is the only rule applied, so the first idle
                // entry in queue order is chosen.
                instance = queue.FirstOrDefault(p => p.ScanStatus == GameInstanceScanStatus.None);
            }

            return instance;
        }

        /// <summary>
        /// Pending scheduled saves are cancelled first, then every type is written synchronously.
        /// </summary>
        private void SafeSaveToDisk()
        {
            try
            {
                _saveScheduler.Cancel();
                SaveToDisk();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to save to disk");
            }
        }

        private void SafeSaveToDiskAsync(Type gameInstanceType)
        {
            // Before initialization the request is dropped; QueueSaveToDisk handles that case with
            // a direct save.
            if (!_initilized)
            {
                return;
            }

            _saveScheduler.Request(gameInstanceType);
        }

        private void Instance_ScanStarted(object sender, EventArgs e)
        {
            IGameInstance gameInstance = sender as IGameInstance;
            if (gameInstance == null)
            {
                _logger.Warn("Scan Started, event sender is not a game instance");
                return;
            }

            _delegate?.OnGameInstanceScanStarted(gameInstance);
        }

        /// <summary>
        /// Forwards the result to the delegate first, then removes the finished instance from its
        /// queue and starts the next scan.
        /// </summary>
        private void Instance_ScanComplete(object sender, GameInstanceScanEventArgs e)
        {
            IGameInstance completedInstance = sender as IGameInstance;
            if (completedInstance == null)
            {
                _logger.Warn("Scan completed, event sender is not a game instance");
                return;
            }

            _delegate?.OnGameInstanceScanComplete(completedInstance, e.ScanStatus, e.ShowNotificationOnComplete);

            // The queue is looked up by the sender's runtime type, unless a running chain for all
            // types, keyed by typeof(object), holds this instance.
            Type type = sender.GetType();
            List<IGameInstance> allTypesQueue;
            if (_isChecking.TryGetValue(typeof(object), out bool allTypesChecking) && allTypesChecking
                && _updateCheckQueues.TryGetValue(typeof(object), out allTypesQueue)
                && allTypesQueue.Any(p => p.Guid == completedInstance.Guid))
            {
                type = typeof(object);
            }

            List<IGameInstance> queue;
            if (!_updateCheckQueues.TryGetValue(type, out queue))
            {
                _logger.Warn("GameDatabase worker queue not initialized for type " + type.Name);
                return;
            }

            try
            {
                // An empty queue returns without calling ProcessQueue.
                if (queue.Count == 0) return;

                // Can't use .Remove since Reference and HashCode might differ
                queue.RemoveAll(p => p.Guid == completedInstance.Guid);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "CGameInstanceDatabase - RemoveAll Failed!");
                try
                {
                    // Clearing the queue means the next ProcessQueue finds nothing to scan and
                    // ends the chain.
                    queue.Clear(); // Make sure we clear any remaining queue entries
                }
                catch
                {
                }
            }

            try
            {
                // Picks the next idle instance from the same queue, so scans for one key run one
                // after another.
                ProcessQueue(type);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "CGameInstanceDatabase - ProcessQueue Failed!");
            }
        }

        /// <summary>
        /// Only the sender's type is checked; the addon in the event arguments is what gets
        /// forwarded.
        /// </summary>
        private void Instance_AddonLoaded(object sender, CEventArgs<AddonInstance> e)
        {
            if (!(sender is IGameInstance))
            {
                _logger.Warn("Addon loaded, event sender is not a game instance");
                return;
            }

            _delegate?.OnGameInstanceAddonDetected(e.Value);
        }

        private void Instance_AddonUninstalled(object sender, EventArgs e)
        {
            // Unlike the other handlers, this one expects the addon itself as the sender, not the
            // game instance.
            AddonInstance addon = sender as AddonInstance;
            if (addon == null)
            {
                _logger.Warn("Mod uninstalled, event sender is not an AddonInstance");
                return;
            }

            _delegate?.OnGameInstanceAddonUninstalled(addon);
        }

        private static bool IsGameInstance(Type type)
        {
            try
            {
                // Keeps only concrete classes implementing IGameInstance, so interfaces and
                // abstract bases are not asked for RegisterType.
                return typeof(IGameInstance).IsAssignableFrom(type) && type.IsClass && !type.IsAbstract;
            }
            catch (TypeLoadException)
            {
                // A type whose fields name an assembly that is not there (WPF under Mono).
                return false;
            }
        }

        #endregion Private
    }
}
