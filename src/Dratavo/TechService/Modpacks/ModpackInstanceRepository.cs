/*
 * Keeps modpack instances in a thread-safe dictionary keyed by id. The dictionary is filled from a
 * JSON file under the app data path when the repository is built, and written back to that file
 * after changes. Loading maps stored local database models to ModpackInstance objects, rebuilds
 * their project paths, and replaces or drops entries by install path. Adds and removes schedule a
 * delayed save, where each new request cancels the pending one. A static flag blocks saving until
 * a load has finished, and snapshots use the same mapping to turn one instance into a JSON string
 * and back.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Dratavo.Common.Extensions;
using Dratavo.Common.IO;
using Dratavo.Domain.Events;
using Dratavo.Domain.Events.Modpacks;
using Dratavo.Domain.Modpacks;
using Dratavo.Logging;
using Dratavo.Model.Mapping;
using Dratavo.Radium;
using Dratavo.Radium.Core;
using Dratavo.Radium.Modpacks;
using Newtonsoft.Json;

namespace Dratavo.TechService.Modpacks
{
    public class ModpackInstanceRepository : IModpackInstanceRepository
    {
        /// <summary>
        /// Exposes the live dictionary rather than a copy, so writes made through it skip the
        /// duplicate checks in AddModpack and schedule no save.
        /// </summary>
        public ConcurrentDictionary<string, ModpackInstance> Collection => _modpackInstances;
        /// <summary>
        /// Static, so it is shared by every repository object; it is set after a load finishes or
        /// when no file exists, and SaveInstancesToDisk checks it before writing.
        /// </summary>
        public static bool HasLoadedInstances { get; protected set; }

        private readonly ConcurrentDictionary<string, ModpackInstance> _modpackInstances = new ConcurrentDictionary<string, ModpackInstance>();
        private string _fullFilePath;
        private readonly ILogger _logger;
        /// <summary>
        /// Serializes whole save operations on this object so a delayed save and a direct save
        /// cannot write the file at the same time.
        /// </summary>
        private readonly object _saveLock = new object();
        /// <summary>
        /// Source for the one pending delayed save; it is replaced on each SafeSaveToDiskAsync call
        /// and set to null once that save runs or is cancelled.
        /// </summary>
        private CancellationTokenSource _saveToDiskTokenSource;
        private readonly IEventBusService _eventBusService;

        public ModpackInstanceRepository(ILogger logger, IEventBusService eventBusService)
        {
            _logger = logger;
            _eventBusService = eventBusService;
            // Loading in the constructor fills the dictionary before any caller can use the
            // repository.
            Initialize();
        }

        public void Initialize()
        {
            // Load and save both read this field, so it must be set before LoadInstancesFromDisk
            // runs.
            _fullFilePath = Path.Combine(RadiumApp.DataPath, "GameInstances", "ModpackGameInstances.json");

            LoadInstancesFromDisk();
        }

        public IEnumerable<ModpackInstance> GetModpacks(int gameId)
        {
            return GetAll();
        }

        public IEnumerable<ModpackInstance> GetModpacksByProjectId(int gameId, int projectId)
        {
            // Both conditions must match, e.g. gameId 432 and projectId 5 keep only packs whose
            // converted GameId is 432 and whose ProjectId is 5.
            return GetAll().Where(modpack => Convert.ToInt32(modpack.GameId) == gameId && modpack.ProjectId == projectId);
        }

        public ModpackInstance GetModpack(string modpackId)
        {
            // Returns null instead of throwing when the id is unknown.
            return TryGet(modpackId, out ModpackInstance modpack)
                ? modpack
                : null;
        }

        public bool TryGet(string modpackId, out ModpackInstance result)
        {
            return _modpackInstances.TryGetValue(modpackId, out result);
        }

        public bool Exists(string modpackId)
        {
            return _modpackInstances.ContainsKey(modpackId);
        }

        public bool DeleteModpack(string modpackId)
        {
            return RemoveModpack(modpackId);
        }

        public IEnumerable<ModpackInstance> GetAll()
        {
            // ToArray takes a snapshot so callers can enumerate while other threads add or remove
            // entries.
            return _modpackInstances.Values.ToArray();
        }

        public void SaveInstancesToDisk()
        {
            try
            {
                // Without this check, a save before loading would replace a file that has not been
                // read yet with whatever is in memory.
                if (!HasLoadedInstances)
                {
                    Logging.Logger.Warn("ModpackInstance DB tried to save before it was loaded!");
                    return;
                }

                lock (_saveLock)
                {
                    var instances = _modpackInstances.Values.ToArray();
                    // The type name is used only in the log lines, and it falls back to the
                    // literal name when the set is empty.
                    var name = instances.Length > 0 ? instances[0].GetType().Name : "ModpackInstance";
                    Logging.Logger.Info($"ModpackInstance.SaveInstancesToDisk: Saving {name} DB with {instances.Length} items");

                    // Creates the GameInstances folder on the first save; an existing folder is
                    // left alone.
                    Directory.CreateDirectory(Path.GetDirectoryName(_fullFilePath));

                    var mapper = BadServiceLocator.Instance.ModelMapper;
                    // Select is lazy, so the mapping runs while the serializer enumerates inside
                    // the write callback, over the array taken above.
                    var localDatabaseInstances = instances.Select(instance => mapper.Map<ModpackInstanceLocalDatabaseModel>(instance));
                    // The file holds a JSON array of ModpackInstanceLocalDatabaseModel, which is
                    // the shape DeserializeInstances reads back.
                    FileEx.AtomicWrite(_fullFilePath, writer => JsonSerializer.CreateDefault().Serialize(writer, localDatabaseInstances));

                    Logging.Logger.Info($"ModpackInstance.SaveInstancesToDisk: Saved {name} DB");
                    Logging.Logger.Debug("Saved modpack instances to: " + _fullFilePath);
                }
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, so callers get no signal that the save failed.
                Logging.Logger.Error(e);
            }
        }

        public void SaveToDisk()
        {
            try
            {
                SaveInstancesToDisk();
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to save modpack instance database");
            }
        }

        /// <summary>
        /// The reverse of the save step: it reads the array of local database models and maps them
        /// to domain objects, and callers restore project paths afterwards.
        /// </summary>
        private ModpackInstance[] DeserializeInstances()
        {
            using (var reader = new StreamReader(_fullFilePath))
            {
                return BadServiceLocator.Instance.ModelMapper.Map<ModpackInstance[]>(Deserialize<ModpackInstanceLocalDatabaseModel[]>(reader));
            }
        }

        private static T Deserialize<T>(TextReader reader)
        {
            var serializer = JsonSerializer.Create();
            // Lets the reader create models whose parameterless constructor is not public.
            serializer.ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor;
            return (T)serializer.Deserialize(reader, typeof(T));
        }

        public string ToSnapshot(ModpackInstance instance)
        {
            // Produces the same JSON shape as one entry of the database file, so FromSnapshot can
            // read it back.
            var localModel = BadServiceLocator.Instance.ModelMapper.Map<ModpackInstanceLocalDatabaseModel>(instance);
            using (var writer = new StringWriter())
            {
                JsonSerializer.CreateDefault().Serialize(writer, localModel);
                return writer.ToString();
            }
        }

        public ModpackInstance FromSnapshot(string snapshot)
        {
            using (var reader = new StringReader(snapshot))
            {
                var instance = BadServiceLocator.Instance.ModelMapper.Map<ModpackInstance>(Deserialize<ModpackInstanceLocalDatabaseModel>(reader));
                // Rebuilds project paths after mapping, the same step LoadInstancesFromDisk
                // applies to each loaded instance.
                RestoreProjectInstancePaths(instance);
                return instance;
            }
        }

        public ModpackInstance GetModpackByInstallPath(string path)
        {
            try
            {
                string normalizedPath = FileUtility.GetNormalizedPath(path, false);
                // Both paths are normalized the same way and compared ignoring case, so two
                // spellings of one folder that differ only in letter case match.
                return _modpackInstances.Values.FirstOrDefault(i => FileUtility.GetNormalizedPath(i.InstallPath, false).Equals(normalizedPath, StringComparison.InvariantCultureIgnoreCase));
            }
            catch (Exception e)
            {
                // Any failure, such as one instance whose path cannot be normalized, makes the
                // whole lookup return null instead of skipping that entry.
                _logger.Error(e);
                return null;
            }
        }

        public bool RemoveModpack(string modpackId, bool saveToDisk = true)
        {
            _modpackInstances.TryGetValue(modpackId, out var instance);
            if (instance != null)
            {
                _logger.Info($"Removing Modpack Instance ID - {modpackId}");
            }
            else
            {
                _logger.Info($"Removing Modpack Instance ID - {modpackId}");
            }

            // A save is scheduled only when something was actually removed, with a 1000 delay
            // instead of the 2000 default used by AddModpack.
            var result = _modpackInstances.TryRemove(modpackId, out instance);
            if (saveToDisk && result)
            {
                SafeSaveToDiskAsync(1000);
            }
            return result;
        }

        public bool ReplaceModpack(string modpackId, ModpackInstance instance)
        {
            _logger.Info($"Replacing Modpack Instance ID - {modpackId}");
            // The removal skips its own save and AddModpack schedules one; the result says whether
            // an old entry existed, and AddModpack returns without adding when another entry
            // already has the same id or install path.
            var replacedPack = RemoveModpack(modpackId, false);
            AddModpack(instance);
            return replacedPack;
        }

        public void LoadInstancesFromDisk()
        {
            try
            {
                ModpackInstance[] instances;

                var fileInfo = new FileInfo(_fullFilePath);
                // A missing file counts as a finished empty load, so later saves are allowed.
                if (!fileInfo.Exists)
                {
                    Logging.Logger.Info("Unable to load game instances from disk. No file was found at: " + _fullFilePath);
                    HasLoadedInstances = true;
                    return;
                }

                instances = DeserializeInstances();
                // Count is 0 when deserialization yields null, for example when the file contains
                // JSON null.
                var count = instances?.Length ?? 0;
                Logging.Logger.Info($"LoadInstancesFromDisk loaded {count} instances");

                if (instances != null && instances.Length > 0)
                {
                    foreach (var instance in instances)
                    {
                        try
                        {
                            RestoreProjectInstancePaths(instance);
                            // When an entry already uses the same folder, the file's version
                            // replaces it through ReplaceModpack, which also saves and publishes a
                            // detected event, unlike the plain add below.
                            var existingInstance = GetModpackByInstallPath(instance.InstallPath);
                            if (existingInstance != null)
                            {
                                ReplaceModpack(existingInstance.Id, instance);
                            }
                            else
                            {
                                var instanceInfo = new DirectoryInfo(instance.InstallPath);
                                // New entries are kept only if their install folder still exists,
                                // so packs whose folders are gone drop out of the next save.
                                if (instanceInfo.Exists)
                                {
                                    AddModpack(instance, saveToDisk: false, publishDetectedEvent: false);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // One bad entry is logged and skipped without stopping the rest of the
                            // load.
                            Logging.Logger.Error(e, "Failed to load game instance from disk");
                        }
                    }
                }
                // Reached only when the whole block succeeds; if reading or parsing the file
                // throws, the flag stays false and saves are refused.
                HasLoadedInstances = true;
            }
            catch (Exception e)
            {
                Logging.Logger.Error(e);
            }
        }

        /// <summary>
        /// Restores the mods folder and install paths on a deserialized ModpackInstance's project instances.
        /// </summary>
        private void RestoreProjectInstancePaths(ModpackInstance instance)
        {
            if (instance?.InstalledProjects == null)
            {
                return;
            }

            string modsFolderPath;
            try
            {
                // If the ModsDirectory getter throws, no project of this instance gets its paths
                // restored.
                modsFolderPath = instance.ModsDirectory.FullName;
            }
            catch (Exception e)
            {
                Logging.Logger.Error(e, $"RestoreProjectInstancePaths: failed to resolve ModsDirectory for modpack '{instance.Id}'");
                return;
            }

            foreach (var projectInstance in instance.InstalledProjects)
            {
                try
                {
                    projectInstance.SetModsFolderPath(modsFolderPath);

                    // Reconstruct a missing InstallPath from the installed file's module name
                    if (string.IsNullOrEmpty(projectInstance.InstallPath))
                    {
                        // Uses the first module's Foldername, e.g. mods folder /packs/a/mods and
                        // folder name example give /packs/a/mods/example.
                        var moduleName = projectInstance.InstalledFile?.Modules?.FirstOrDefault()?.Foldername;
                        if (!string.IsNullOrEmpty(moduleName))
                        {
                            projectInstance.SetInstallPath(Path.Combine(modsFolderPath, moduleName));
                        }
                    }
                }
                catch (Exception e)
                {
                    Logging.Logger.Error(e, $"RestoreProjectInstancePaths: failed to restore paths for project " +
                        $"'{projectInstance?.InstanceID}' in modpack '{instance.Id}'");
                }
            }
        }

        public void AddModpack(ModpackInstance instance, bool saveToDisk = true, bool publishDetectedEvent = true)
        {
            // Checks id and the exact install path string; this path check neither normalizes nor
            // ignores case, unlike GetModpackByInstallPath, and a duplicate returns without a save
            // or an event.
            if (_modpackInstances.ContainsKey(instance.Id)
                || _modpackInstances.Values.Any(i => i.InstallPath == instance.InstallPath))
            {
                return;
            }

            _modpackInstances.TryAdd(instance.Id, instance);

            if (saveToDisk)
            {
                SafeSaveToDiskAsync();
            }

            if (publishDetectedEvent)
            {
                // The event carries the id as a string.
                _eventBusService.Publish(new ModpackDetectedEvent(instance.Id.ToString()));
            }
        }

        private void CancelSaveToDiskAsync()
        {
            try
            {
                var oldToken = _saveToDiskTokenSource;
                try
                {
                    // Exceptions here, such as from a source the save callback already disposed,
                    // are ignored.
                    oldToken?.Cancel();
                    oldToken?.Dispose();
                }
                catch
                {
                    // ignored
                }
            }
            finally
            {
                // Clears the field even if cancelling or disposing threw.
                _saveToDiskTokenSource = null;
            }
        }

        private void SafeSaveToDiskAsync(int delay = 2000)
        {
            // Cancelling the pending save first means a burst of changes restarts the wait, so
            // normally only the last request in the burst leads to a save.
            CancelSaveToDiskAsync();

            _saveToDiskTokenSource = new CancellationTokenSource();
            // With the default 2000, a second add made 1500 after the first cancels the first wait
            // and starts a new wait of 2000.
            TaskEx.Delay(delay, _saveToDiskTokenSource.Token, _ =>
            {
                try
                {
                    _logger.Info("Saving to disk (a).");
                    SaveToDisk();
                }
                catch (Exception e)
                {
                    _logger.Error(e, "Failed to save (a) to disk.");
                }
                finally
                {
                    try
                    {
                        // After the save runs, the callback disposes and clears whichever source
                        // is currently stored in the field.
                        _saveToDiskTokenSource?.Dispose();
                    }
                    catch
                    {
                        // ignored
                    }
                    finally
                    {
                        _saveToDiskTokenSource = null;
                    }
                }
            }, null);
        }
    }
}
