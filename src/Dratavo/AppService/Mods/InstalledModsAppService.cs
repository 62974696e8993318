/*
 * Lets callers list, install, update, uninstall and configure installed mods. Each call targets
 * either a modpack instance (a string id) or a game instance (a Guid). Most public methods try the
 * modpack repository first and fall back to the game-instance repository, so the same id string
 * can reach either branch. Reads pass domain objects through the mapper. Writes change the domain
 * objects, publish events and save to disk. Installs and updates run as jobs on a per-id execution
 * queue and are registered with the operation tracker. Batch operations collect one response per
 * item instead of stopping at the first failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.AppService.Mods;
using FenlaLia.Contract.Minecraft;
using FenlaLia.Contract.Project;
using Dratavo.Domain.Collection;
using Dratavo.Domain.Events;
using Dratavo.Domain.Events.Modpacks;
using Dratavo.Domain.Events.Projects;
using Dratavo.Domain.Games;
using InstallSource = Dratavo.Domain.Games.InstallSource;
using UpdateInstalledAddonPropertiesChange = FenlaLia.Contract.Project.UpdateInstalledAddonPropertiesChange;
using ProjectType = Dratavo.Domain.Projects.ProjectType;
using Utility = Dratavo.Common.IO.Utility;
using Dratavo.Domain.Games.Prerequisites;
using Dratavo.Domain.Modpacks;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Domain.Projects.Operation;
using Dratavo.Common;
using Dratavo.Common.Extensions;
using Dratavo.Common.IO;
using Dratavo.Domain.Games.Instance;
using Dratavo.Games.Minecraft;
using Dratavo.Logging;
using Dratavo.Radium;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Modpacks;
using Dratavo.Radium.Mods;
using Dratavo.Radium.DesktopService.Features.Mods.Contracts;
using Dratavo.Radium.Games.Instance;
using Dratavo.Radium.InstallManagement;
using Dratavo.Common.Threading;

namespace Dratavo.AppService.Mods
{
    /// <summary>
    /// Holds no state of its own apart from the injected services, all of which are read-only and
    /// set once in the constructor.
    /// </summary>
    class InstalledModsAppService : IInstalledModsAppService
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Converts installed modpack projects and game-instance mods into InstalledModModel.
        /// Game-instance mods are passed with a second argument of true; modpack projects are
        /// passed without it.
        /// </summary>
        private readonly IInstalledModMapper _installedModMapper;
        /// <summary>
        /// Game instances are looked up by Guid, parsed from the caller's id string, except that
        /// UpdateInstalledModProperties passes the raw string to Get.
        /// </summary>
        private readonly IGameInstanceRepository _gameInstanceRepository;
        /// <summary>
        /// Modpack instances are looked up by their raw string id, and this lookup is always tried
        /// before the game-instance one.
        /// </summary>
        private readonly IModpackInstanceRepository _modpackInstanceRepository;
        private readonly IProjectRepository _projectRepository;
        private readonly IProjectUpdateService _projectUpdateService;
        /// <summary>
        /// Hands out one execution queue per id string. Both game-instance and modpack installs go
        /// through it.
        /// </summary>
        private readonly IGameInstanceExecutionQueueRepository _gameInstanceExecutionQueueRepository;
        /// <summary>
        /// Creates a prerequisite detector for a game id; a null detector means there is nothing to
        /// check.
        /// </summary>
        private readonly IGamePrerequisiteDetectorFactory _gamePrerequisiteDetectorFactory;
        /// <summary>
        /// Installs projects into modpacks; game instances install through the instance object
        /// instead.
        /// </summary>
        private readonly IProjectInstallService _projectInstallService;
        /// <summary>
        /// Deletes a modpack project's files on disk before the project is removed from the
        /// modpack's list.
        /// </summary>
        private readonly IInstalledModService _installedModService;
        /// <summary>
        /// Used only for the first-load update check of unlocked Minecraft game instances in
        /// GetAll.
        /// </summary>
        private readonly IModpackInstanceService _modpackInstanceService;
        private readonly IEventBusService _eventBusService;
        private readonly InstallTaskManager _installedModsInstallTaskManager;
        /// <summary>
        /// Receives each install or update task together with display data (name, image, author)
        /// for the operation.
        /// </summary>
        private readonly IProjectOperationTracker _addonsInstallTaskTracker;
        /// <summary>
        /// Called after each game-instance mod is resolved for uninstall; its failures never stop
        /// the uninstall.
        /// </summary>
        private readonly IProjectInstallOperationHooks _projectInstallOperationHooks;

        /// <summary>
        /// Every dependency is stored as given, with no null checks. The provider is the only one
        /// dereferenced here, so a null provider fails at construction and any other null fails
        /// only when it is used.
        /// </summary>
        public InstalledModsAppService(
            ILogger logger,
            IInstalledModMapper installedModMapper,
            IGameInstanceRepository gameInstanceRepository,
            IModpackInstanceRepository modpackInstanceRepository,
            IProjectRepository projectRepository,
            IProjectUpdateService projectUpdateService,
            IGameInstanceExecutionQueueRepository gameInstanceTaskSchedulerRepository,
            IGamePrerequisiteDetectorFactory gamePrerequisiteDetectorFactory,
            IProjectInstallService projectInstallService,
            IInstalledModService installedModService,
            IModpackInstanceService modpackInstanceService,
            IEventBusService eventBusService,
            IProjectOperationTracker addonsInstallTaskTracker,
            IInstallTaskManagerProvider installTaskManagerProvider,
            IProjectInstallOperationHooks projectInstallOperationHooks)
        {
            _logger = logger;
            _installedModMapper = installedModMapper;
            _gameInstanceRepository = gameInstanceRepository;
            _modpackInstanceRepository = modpackInstanceRepository;
            _projectRepository = projectRepository;
            _projectUpdateService = projectUpdateService;
            _gameInstanceExecutionQueueRepository = gameInstanceTaskSchedulerRepository;
            _gamePrerequisiteDetectorFactory = gamePrerequisiteDetectorFactory;
            _projectInstallService = projectInstallService;
            _installedModService = installedModService;
            _modpackInstanceService = modpackInstanceService;
            _eventBusService = eventBusService;
            _addonsInstallTaskTracker = addonsInstallTaskTracker;
            // The install task manager comes from the provider's addon manager rather than being
            // injected directly.
            _installedModsInstallTaskManager = installTaskManagerProvider.AddonInstallTaskManager;
            _projectInstallOperationHooks = projectInstallOperationHooks;
        }

        public void Initialize()
        {
            // Initialization runs in the background. TryRun is given the task-returning lambda, so
            // Initialize returns without waiting for it.
            TaskEx.TryRun(() => InitializeInternalAsync());
        }

        /// <summary>
        /// Returns null, not an empty array, when the id is a valid Guid but matches no game
        /// instance. GetByGroupId relies on that to pass null through.
        /// </summary>
        public async Task<InstalledModModel[]> GetAll(string instanceId)
        {
            // Check if it's a modpack we're retrieving installed mods for
            if (_modpackInstanceRepository.TryGet(instanceId, out var modpackInstance))
            {
                // The modpack branch never runs the first-load update check; only game instances
                // do.
                return _installedModMapper.Map(modpackInstance.InstalledProjects).ToArray();
            }
            
            // Guid.Parse throws on an id that is neither a known modpack nor a valid Guid, so a
            // malformed id fails here rather than returning null.
            if (!_gameInstanceRepository.TryGet(System.Guid.Parse(instanceId), out var gameInstance))
            {
                return null;
            }

            // The update check runs once per loaded instance, only for unlocked Minecraft
            // instances. The flag is set after the awaited check, so if the check throws, the flag
            // stays clear and the check is tried again on the next call.
            if (gameInstance is MinecraftGameInstance minecraftGameInstance
                && minecraftGameInstance.IsUnlocked
                && !minecraftGameInstance.CheckedForUpdatesOnFirstLoad)
            {
                _logger.Info($"Checking for updates on first load for modpack {minecraftGameInstance.Name}");
                // The game instance's Guid is turned into a string and handed to the modpack
                // instance service. The mapping below runs only after this awaited check finishes.
                await _modpackInstanceService.CheckForUpdatesAsync(minecraftGameInstance.Guid.ToString());
                minecraftGameInstance.MarkCheckedForUpdatesOnFirstLoad();
            }

            // The null-conditional keeps a null mapper result as null rather than throwing.
            return _installedModMapper.Map(gameInstance?.InstalledMods)?.ToArray();
        }

        /// <summary>
        /// The lookup order matches GetAll. In the modpack branch, each project's InstanceID is
        /// turned into a string and compared exactly with installedProjectId, and the first match
        /// wins. With no match, null goes to the mapper. Unlike GetAll, this method runs no update
        /// check.
        /// </summary>
        public Task<InstalledModModel> GetById(string instanceId, string installedProjectId)
        {
            if (_modpackInstanceRepository.TryGet(instanceId, out var modpackInstance))
            {
                var installedProject = modpackInstance.InstalledProjects.FirstOrDefault(project => project.InstanceID.ToString() == installedProjectId);
                // The modpack branch maps without the extra true argument that the game-instance
                // branch passes.
                return Task.FromResult(_installedModMapper.Map(installedProject));
            }
            
            if (!_gameInstanceRepository.TryGet(System.Guid.Parse(instanceId), out var gameInstance))
            {
                return Task.FromResult((InstalledModModel) null);
            }
            
            return Task.FromResult(_installedModMapper.Map(gameInstance.GetInstalledModByID(installedProjectId), true));
        }

        /// <summary>
        /// Looks up by project (mod) id rather than installed-instance id. The modpack side uses
        /// the InstalledProjectsByModId dictionary; the game side uses GetInstalledModByModID.
        /// </summary>
        public Task<InstalledModModel> GetByProjectId(string instanceId, int projectId)
        {
            if (_modpackInstanceRepository.TryGet(instanceId, out var modpackInstance))
            {
                // The result of TryGetValue is ignored. On a miss, installedProject keeps its
                // default value and that is mapped.
                modpackInstance.InstalledProjectsByModId.TryGetValue(projectId, out var installedProject);
                return Task.FromResult(_installedModMapper.Map(installedProject));
            }
            
            if (!_gameInstanceRepository.TryGet(System.Guid.Parse(instanceId), out var gameInstance))
            {
                return Task.FromResult((InstalledModModel) null);
            }

            return Task.FromResult(_installedModMapper.Map(gameInstance.GetInstalledModByModID(projectId), true));
        }

        /// <summary>
        /// Reuses GetAll, so it can also trigger the Minecraft first-load update check, and a
        /// malformed non-modpack id throws from Guid.Parse here too.
        /// </summary>
        public async Task<InstalledModModel[]> GetByGroupId(string instanceId, string groupId)
        {
            var installedProjects = await GetAll(instanceId);

            // A null installed-project list stays null. A project with no preferences matches only
            // when groupId is null.
            return installedProjects?.Where(project => project?.Preferences?.GroupId == groupId).ToArray();
        }

        #region InstallMod
        /// <summary>
        /// The modpack lookup only tests whether the id exists; the instance is discarded. Both
        /// branches install a new project (update false) with the caller's install source.
        /// </summary>
        public Task<CommonAddonResponse> InstallModAsync(string gameInstanceGuid, int addonId, int fileId, InstallSource installSource)
        {
            if (_modpackInstanceRepository.TryGet(gameInstanceGuid, out var _))
            {
                return InstallProjectToModpackAsync(gameInstanceGuid, addonId, fileId, installSource);
            }
            else
            {
                return InstallOrUpdateModAsync(gameInstanceGuid, addonId, fileId, false, installSource);
            }
        }

        /// <summary>
        /// Goes straight to the modpack queue path without checking that the modpack exists. A
        /// missing modpack is found inside the queued job and reported as a failed response.
        /// </summary>
        public Task<CommonAddonResponse> InstallProjectToModpackAsync(string modpackId, int projectId, int fileId, InstallSource InstallSource)
        {
            return InstallOrUpdateProjectInModpackAsync(modpackId, projectId, fileId, false, InstallSource);
        }
        #endregion

        #region UninstallAddon

        /// <summary>
        /// The modpack branch runs synchronously, so the method has nothing to await unless the id
        /// falls through to the game-instance path.
        /// </summary>
        public async Task<UninstallAddonResponse[]> UninstallAsync(string collectionId, string[] installedProjectIds)
        {
            if(_modpackInstanceRepository.TryGet(collectionId, out var modpackInstance))
            {
                return UninstallFromModpack(modpackInstance, installedProjectIds);
            }
            return await UninstallFromGameInstanceAsync(collectionId, installedProjectIds);
        }

        /// <summary>
        /// Throws ModpackNotFoundException for an unknown modpack instead of returning responses.
        /// The removals run eagerly inside UninstallFromModpack; only the copy into
        /// RemoveProjectsFromModpackResponse is deferred until the caller enumerates the result.
        /// </summary>
        public IEnumerable<RemoveProjectsFromModpackResponse> RemoveProjectsFromModpack(string modpackId, int[] projectIds)
        {
            var modpackInstance = _modpackInstanceRepository.GetModpack(modpackId) ?? throw new Dratavo.AppService.Minecraft.Errors.ModpackNotFoundException(modpackId);
            // Filters installed projects by their ModID, so each installed match yields one id
            // however often its mod id repeats. For example, projectIds [5, 5, 9] with only mod 5
            // installed gives a single installed id, and 9 is ignored.
            var installedProjectIds = modpackInstance.InstalledProjects.Where(project => projectIds.Contains(project.ModID)).Select(project => project.InstanceID.ToString()).ToArray();
            return UninstallFromModpack(modpackInstance, installedProjectIds).Select(response => new RemoveProjectsFromModpackResponse
            {
                success = response.success, modName = response.modName, modId = response.modId, error = response.error
            });
        }

        /// <summary>
        /// For each requested id: look it up, remove it, record a response. One failure sets only
        /// that response to failed and the loop goes on.
        /// </summary>
        private UninstallAddonResponse[] UninstallFromModpack(ModpackInstance modpackInstance, string[] installedProjectIds)
        {
            var listOfResponses = new List<UninstallAddonResponse>();
            foreach (var installedProjectId  in installedProjectIds)
            {
                var installedProject = modpackInstance.InstalledProjects.FirstOrDefault(project => project.InstanceID.ToString() == installedProjectId);
                if (installedProject is null)
                {
                    _logger.Info($"Installed Project {installedProjectId} does not exist in modpack instance {modpackInstance.Id} - {modpackInstance.Name}");
                }
                else
                {
                    // The response starts out as success, so the catch block only has to clear
                    // success and copy the exception message.
                    var response = new UninstallAddonResponse()
                    {
                        success = true,
                        modName = installedProject.Name,
                        modId = installedProject.ModID,
                        installedModId = installedProjectId
                    };
                    try
                    {
                        RemoveProject(modpackInstance, installedProject);
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e, $"UninstallAddonInstance(): {e.Message}");
                        response.success = false;
                        response.error = e.Message;
                    }
                    listOfResponses.Add(response);
                }
            }
            // Modpack changes are saved once after all removals. Ids that are not found are logged
            // and produce no response.
            _modpackInstanceRepository.SaveToDisk();
            return listOfResponses.ToArray();
        }

        /// <summary>
        /// Runs three steps in order: delete the files, remove the project from the modpack,
        /// publish the event. The event is published only if both earlier steps succeed. The
        /// modpack is not saved here; the caller saves once after the batch.
        /// </summary>
        private void RemoveProject(ModpackInstance modpackInstance, ProjectInstance installedProject)
        {
            _logger.Info($"UnInstalling Project {installedProject.Name} - {installedProject.ModID} from modpack instance {modpackInstance.Id} - {modpackInstance.Name}");
            // Files are deleted before the project is removed from the modpack. If the deletion
            // throws, the project stays listed and the response reports the error.
            _installedModService.DeleteProjectFiles(modpackInstance, installedProject);
            modpackInstance.RemoveInstalledProject(installedProject);

            // The event carries the modpack id and InstanceType.ModpackInstance so that listeners
            // can tell it apart from game-instance uninstalls.
            _eventBusService.Publish(new ProjectUninstalledEvent(installedProject, modpackInstance.Id, InstanceType.ModpackInstance));
        }

        /// <summary>
        /// Processes the ids one after another. Each mod goes through saved-variable cleanup (when
        /// the instance preference asks for it), the uninstall hook, and then Uninstall. Every
        /// resolved mod produces exactly one response, whether it succeeded or failed.
        /// </summary>
        private async Task<UninstallAddonResponse[]> UninstallFromGameInstanceAsync(string gameInstanceGuid, string[] installedModsIds)
        {
            var listOfResponses = new List<UninstallAddonResponse>();
            IGameInstance gameInstance = _gameInstanceRepository.Get(gameInstanceGuid);

            foreach (var installedModId in installedModsIds)
            {
                // These defaults are what the error response reports if an exception is thrown
                // before the mod is resolved.
                string installedModName = "";
                int modID = -1;
                try
                {
                    // Ids are installed-instance ids, not project ids; this matches what GetById
                    // and GetAll return as the installed id.
                    var installedMod = gameInstance.GetInstalledModByID(installedModId);
                    if (installedMod == null)
                    {
                        _logger.Info($"Installed Mod {installedModId} does not exist in instance {gameInstanceGuid} - {gameInstance.Name}");
                        // Ids that are not found are skipped without producing a response, so the
                        // result can have fewer entries than were requested.
                        continue;
                    }

                    installedModName = installedMod.Name;
                    modID = installedMod.ModID;

                    _logger.Info($"UnInstalling Mod {installedMod.Name} - {installedMod.ModID} from instance {gameInstanceGuid} - {gameInstance.Name}");
                    // A failure to delete saved variables is only logged, so the uninstall still
                    // goes ahead.
                    if (gameInstance.PreferenceDeleteSavedVariables)
                    {
                        try
                        {
                            installedMod.DeleteSavedVariables();
                        }
                        catch(Exception e)
                        {
                            _logger.Error(e, $"Failed to delete saved variables. Mod: {installedModId}, Instance: {gameInstanceGuid} - {gameInstance.Name}");
                        }
                        
                    }

                    // Failures in the post-uninstall hook are swallowed and logged without the
                    // exception, so they never block the uninstall.
                    try
                    {
                        // The instance's GameTypeID is cast to GameId for the hook. The cast
                        // converts by numeric value.
                        await _projectInstallOperationHooks.OnUninstalled(installedMod, (GameId)gameInstance.GameTypeID);
                    }
                    catch
                    {
                        _logger.Error($"Couldn't perform post uninstallation action for mod {installedMod.Name} in game {installedMod.GameID}");
                    }

                    // The installed file is captured before Uninstall, so its id and name can
                    // still be reported afterwards.
                    var installedFile = installedMod.InstalledFile;
                    // The second argument comes from the instance's preference for deleting
                    // orphaned dependencies. The returned bool, not an exception, decides success.
                    var isUninstalled = installedMod.Uninstall(false, gameInstance.PreferenceDeleteOrphanedDependencies, false, true);
                    // A false result from Uninstall is reported with the fixed text "internal
                    // error"; the file details captured above are included either way.
                    var response = new UninstallAddonResponse()
                    {
                        success = isUninstalled,
                        modName = installedMod.Name,
                        modId = installedMod.ModID,
                        error = isUninstalled ? null : "internal error",
                        installedModId = installedModId,
                        fileId = installedFile?.Id,
                        fileName = installedFile?.FileName
                    };

                    listOfResponses.Add(response);
                }
                catch (Exception e)
                {
                    // Exceptions from lookup or Uninstall land here, after logging, as a failed
                    // response for that id only; the loop continues with the next id.
                    _logger.Error(e, $"UninstallAddonInstance(): {e.Message}");
                    listOfResponses.Add(new UninstallAddonResponse()
                    {
                        success = false,
                        modName = installedModName,
                        modId = modID,
                        error = e.Message,
                        installedModId = installedModId
                    });
                }
            }
            // The instance is saved once after the whole batch, including when some mods failed.
            gameInstance.SaveToDisk();
            return listOfResponses.ToArray();
        }

        #endregion

        #region DeleteSavedVariables
        /// <summary>
        /// Takes an addon (project) id, not an installed-instance id. Not-found conditions are
        /// thrown inside the try block, so they come back through the general catch as a failed
        /// response with ErrorCode General and are not rethrown.
        /// </summary>
        public CommonAddonResponse DeleteSavedVariables(string gameInstanceGuid, int addonId)
        {
            try
            {
                // The Guid constructor throws FormatException for a malformed id; that reaches the
                // general catch and yields ErrorCode General.
                var id = new Guid(gameInstanceGuid);
                if (!_gameInstanceRepository.TryGet(id, out IGameInstance gameInstance))
                {
                    throw new Exception($"Game instance {gameInstanceGuid} not found!.");
                }

                var installedMod = gameInstance.GetInstalledModByModID(addonId);
                if (installedMod is null)
                {
                    throw new Exception($"Addon {addonId} does not exist within instance {gameInstanceGuid}");
                }

                // The bool returned by the mod decides the result; false gives "internal error"
                // with ErrorCode General.
                var success = installedMod.DeleteSavedVariables();

                return new CommonAddonResponse()
                {
                    Success = success,
                    Error = success ? null : "internal error",
                    ErrorCode = success ? OperationErrorReason.NoError : OperationErrorReason.General,
                };
            }
            catch(UnauthorizedAccessException e)
            {
                // UnauthorizedAccessException does not derive from IOException, so these two
                // specific catches cannot shadow each other, but both must stay above the general
                // catch.
                _logger.Error(e, $"CInstalledAddonExtension - DeleteSavedVariables UnauthorizedAccessException!");
                return new CommonAddonResponse()
                {
                    Success = false,
                    Error = $"Unauthorized Access: {e.Message}",
                    ErrorCode = OperationErrorReason.Permissions,
                };
            }
            catch (IOException e)
            {
                _logger.Error(e, $"CInstalledAddonExtension - DeleteSavedVariables IOException!");
                return new CommonAddonResponse()
                {
                    Success = false,
                    Error = $"IO Error: {e.Message}",
                    ErrorCode = OperationErrorReason.IOException,
                };
            }
            catch (Exception e)
            {
                // Catches everything else, including the not-found exceptions thrown above, and
                // still checks the exception's type when choosing the error code.
                _logger.Error(e, $"Failed deleting saved variables. {e.Message}");
                return new CommonAddonResponse()
                {
                    Success = false,
                    Error = e.Message,
                    ErrorCode = e is UnauthorizedAccessException ? OperationErrorReason.Permissions : e is IOException ? OperationErrorReason.IOException :  OperationErrorReason.General
                };
            }
        }
        #endregion

        #region UpdateInstalledMods
        /// <summary>
        /// Modpack ids are handed to UpdateAllProjectsInModpackAsync. For a game instance, the mods
        /// that are included in Update All and belong to one of four categories are updated one by
        /// one. The failed mods' names are gathered into a single error. A missing instance is
        /// thrown and reported by the outer catch.
        /// </summary>
        public async Task<CommonAddonResponse> UpdateAllModsAsync(string gameInstanceGuid)
        {
            try
            {
                if (_modpackInstanceRepository.TryGet(gameInstanceGuid, out var modpackInstance))
                {
                    return await UpdateAllProjectsInModpackAsync(modpackInstance);
                }

                if (!_gameInstanceRepository.TryGet(Guid.Parse(gameInstanceGuid), out IGameInstance gameInstance))
                {
                    throw new Exception($"Game instance {gameInstanceGuid} not found in database.");
                }

                // Only Addon, Plugin, Mod and Config categories qualify. Mods in any other
                // category, or with IncludeInUpdateAll off, are left as they are.
                var installedAddons = gameInstance
                    .InstalledAddons
                    .Where(addon => addon.IncludeInUpdateAll)
                    .Where(addon => addon.Category is ModCategory.Addon or ModCategory.Plugin or ModCategory.Mod or ModCategory.Config)
                    .ToList();

                var modsList = new List<string>();
                bool isDiskFull = false;
                // Each mod is updated to its LatestFile. An exception raised outside
                // UpdateModAsync, such as a null LatestFile, leaves the loop through the outer
                // catch, so mods after it are not tried.
                foreach (var installedAddon in installedAddons)
                {
                    // Each mod is updated in turn and awaited, so a slow or failing mod delays but
                    // does not stop the rest of the batch.
                    var response = await UpdateModAsync(gameInstance.Guid.ToString(), installedAddon.ModID, installedAddon.LatestFile.Id);
                    // A null response, which comes back for a game instance that cannot be found,
                    // counts as a failure just like Success false.
                    if (response?.Success != true)
                    {
                        modsList.Add(installedAddon.Name);
                        // Once any mod fails because the disk is full, the flag stays set for the
                        // rest of the loop, and the whole batch is reported as DiskFull.
                        isDiskFull = isDiskFull || response?.ErrorCode == OperationErrorReason.NotEnoughSpaceOnTheDisk;
                    }
                }

                if (modsList.Count == 0)
                {
                    return new CommonAddonResponse { Success = true };
                }
                else
                {
                    // Names are joined in update order. For example, failures of "A" and then "B"
                    // give "Failed to update A, B".
                    string error = $"Failed to update {string.Join(", ", modsList)}";
                    _logger.Error($"UpdateAllAddons(): {error} in instance {gameInstanceGuid}");
                    // Only DiskFull is distinguished here. Any other batch of failures keeps
                    // ErrorCode at Success, and the names of the failed mods are carried in Error.
                    return new CommonAddonResponse { Success = false, Error = error, ErrorCode = isDiskFull ? OperationErrorReason.NotEnoughSpaceOnTheDisk : OperationErrorReason.NoError };
                }
            }
            catch (Exception e)
            {
                // The outer catch sets no ErrorCode and reports only the exception message, not
                // the names of mods that had already failed.
                _logger.Error(e, $"UpdateAllAddons(): {e.Message}");
                return new CommonAddonResponse { Success = false, Error = e.Message };
            }
        }

        /// <summary>
        /// Routes by id like InstallModAsync but with update true. The game-instance branch uses
        /// the default install source.
        /// </summary>
        public Task<CommonAddonResponse> UpdateModAsync(string gameInstanceGuid, int addonId, int fileId)
        {
            if (_modpackInstanceRepository.TryGet(gameInstanceGuid, out var _))
            {
                return UpdateProjectInModpackAsync(gameInstanceGuid, addonId, fileId);
            }
            
            else
            {
                return InstallOrUpdateModAsync(gameInstanceGuid, addonId, fileId, true);
            }
        }

        /// <summary>
        /// A locked project is the only case that returns without queuing. A missing modpack or
        /// project falls through to the queued path, where a missing modpack raises an error that
        /// comes back as a failed response.
        /// </summary>
        public Task<CommonAddonResponse> UpdateProjectInModpackAsync(string modpackId, int addonId, int fileId)
        {
            var modpackInstance = _modpackInstanceRepository.GetModpack(modpackId);
            if(modpackInstance is not null && modpackInstance.InstalledProjectsByModId.TryGetValue(addonId, out var installedProject))
            {
                // A locked project is skipped but reported as a success, so Update All does not
                // count it as a failure.
                if(installedProject is not null && installedProject.GetIsLocked())
                {
                    _logger.Info($"Skipping update for locked project {addonId} in modpack {modpackId} - {modpackInstance.Name}");
                    return Task.FromResult(new CommonAddonResponse
                    {
                        Success = true
                    });
                }
            }
            
            // Uses the default install source because updates carry none.
            return InstallOrUpdateProjectInModpackAsync(modpackId, addonId, fileId, true);
        }
        #endregion

        #region UpdateInstalledMod
        /// <summary>
        /// Turns the desktop-service request, which names the mod by project id, into the contract
        /// change, which names it by installed mod id. If the instance or mod is not found, the
        /// null-conditionals leave InstalledModId null instead of throwing here.
        /// </summary>
        public CommonAddonResponse UpdateInstalledModProperties(Dratavo.Radium.DesktopService.Features.Mods.Contracts.UpdateInstalledAddonPropertiesChange request)
        {
            // The change names the mod by its project id; the change by installed mod id applies it.
            var change = new UpdateInstalledAddonPropertiesChange
            {
                GameInstanceGuid = request.GameInstanceGuid,
                InstalledModId = _gameInstanceRepository.Get(request.GameInstanceGuid)?.GetInstalledModByModID(request.AddonId)?.ID,
                AlternateFile = request.AlternateFile,
                IsIgnored = request.IsIgnored,
                ReleaseType = (global::FenlaLia.Contract.Project.ProjectFileReleaseType?)request.ReleaseType
            };
            // AutoInstallUpdates is set on the change only when the request has a value; GroupId
            // is not copied from the request at all.
            if (request.AutoInstallUpdates.HasValue)
                change.AutoInstallUpdates = request.AutoInstallUpdates;
            return UpdateInstalledModProperties(change);
        }

        /// <summary>
        /// Applies the optional preferences in a fixed order: alternate file, auto-install,
        /// ignored, release type, group. Then it runs one auto-update if any setter that reports a
        /// change said so. Any exception, including a missing instance or addon, becomes a failed
        /// response.
        /// </summary>
        public CommonAddonResponse UpdateInstalledModProperties(UpdateInstalledAddonPropertiesChange request)
        {
            try
            {
                var id = new Guid(request.GameInstanceGuid);
                if (!_gameInstanceRepository.TryGet(id, out IGameInstance gameInstance))
                {
                    var error = $"Game instance {request.GameInstanceGuid} not found!";
                    throw new Exception(error);
                }

                var gameInstanceAddon = gameInstance.GetInstalledModByID(request.InstalledModId);
                if (gameInstanceAddon is null)
                {
                    throw new Exception($"Addon {request.InstalledModId} not found for gameInstance {request.GameInstanceGuid}");
                }

                if (request.AlternateFile != null)
                {
                    // The nullable bool is cast only after the null check, so an unset
                    // AlternateFile leaves the preference alone.
                    gameInstanceAddon.SetPreferenceAlternateFile((bool)request.AlternateFile);
                }

                // Short-circuit evaluation: the auto-install preference is touched only when the
                // request marks it as specified.
                bool needAutoUpdate = request.AutoInstallUpdatesSpecified && gameInstanceAddon.SetPreferenceAutoInstallUpdates(request.AutoInstallUpdates, false);

                if (request.IsIgnored.HasValue)
                {
                    // The |= keeps needAutoUpdate true if the auto-install step already set it,
                    // and the ignore setter runs whether or not that step reported a change.
                    needAutoUpdate |= gameInstanceAddon.SetPreferenceIsIgnored(request.IsIgnored.Value, false);
                }

                // Changing the release type triggers an immediate update check, so the auto-update
                // below sees the newest file for the new channel.
                if (request.ReleaseType.HasValue && gameInstanceAddon.SetPreferenceReleaseType((Dratavo.Domain.Projects.Files.ProjectFileReleaseType)request.ReleaseType.Value, false))
                {
                    needAutoUpdate = true;
                    // The update check is called with true, and it runs before
                    // AutoUpdateIfRequired further down.
                    _projectUpdateService.CheckForUpdates(gameInstanceAddon, true);
                }

                // set group id
                if (!string.IsNullOrEmpty(request.GroupId))
                {
                    // set group id to null for root
                    if (request.GroupId == "root")
                    {
                        // An empty or null GroupId leaves the group unchanged, and the value
                        // "root" clears it.
                        gameInstanceAddon.SetGroupId(null);
                    }
                    else
                    {
                        gameInstanceAddon.SetGroupId(request.GroupId);
                    }
                }

                // The setters above are called with false, and one auto-update runs at the end
                // only if some setting reported a change.
                if (needAutoUpdate)
                {
                    // The group change alone never triggers this, because group changes do not
                    // touch needAutoUpdate.
                    gameInstanceAddon.AutoUpdateIfRequired();
                }

                return new CommonAddonResponse() { Success = true };
            }
            catch (Exception e)
            {
                _logger.Error(e, $"UpdateInstalledAddonProperties(): {e.Message}");
                // The failure response carries only the message; ErrorCode is not set here.
                return new CommonAddonResponse() { Success = false, Error = e.Message };
            }
        }
        #endregion

        #region Mapping
        /// <summary>
        /// Game-instance addons are mapped with true, the same as in GetById and GetByProjectId.
        /// </summary>
        public InstalledModModel ToInstalledModModel(AddonInstance addonInstance)
        {
            return _installedModMapper.Map(addonInstance, true);
        }

        public InstalledModModel ToInstalledModModel(ProjectInstance projectInstance)
        {
            return _installedModMapper.Map(projectInstance);
        }
        #endregion

        #region LockState

        /// <summary>
        /// Throws, rather than returning a response, when the instance or project is missing. A
        /// malformed non-modpack id throws FormatException from Guid.Parse instead of the "not
        /// found" exception. Only the modpack branch publishes a change event.
        /// </summary>
        public void ChangeProjectLockedState(string instanceId, string projectInstanceId, bool locked)
        {
            if (_modpackInstanceRepository.TryGet(instanceId, out var modpackInstance))
            {
                var projectInstance = modpackInstance.InstalledProjects.FirstOrDefault(p => p.InstanceID.ToString() == projectInstanceId);
                if (projectInstance is null)
                {
                    _logger.Error($"Project {projectInstanceId} not found for modpack instance {instanceId}");
                    throw new Exception($"Project {projectInstanceId} not found for modpack instance {instanceId}");
                }

                // The project is matched by the string form of its InstanceID, as in GetById.
                projectInstance.SetIsLocked(locked);

                _eventBusService.Publish(new ProjectInstanceChangedEvent(projectInstance, instanceId, InstanceType.ModpackInstance));
            }
            else if (_gameInstanceRepository.TryGet(System.Guid.Parse(instanceId), out var gameInstance))
            {
                var installedProject = gameInstance.GetInstalledModByID(projectInstanceId);
                if (installedProject is null)
                {
                    _logger.Error($"Project '{projectInstanceId}' not found for instance '{instanceId}'.");
                    throw new Exception($"Project '{projectInstanceId}' not found for instance '{instanceId}'.");
                }

                // The game-instance branch publishes no event and does not save the instance here.
                installedProject.SetIsLocked(locked);
            }

            else
            {
                _logger.Error($"Instance '{instanceId}' not found.");
                throw new Exception($"Instance '{instanceId}' not found.");
            }
        }

        #endregion LockState
        

        #region UpdateProject

        /// <summary>
        /// Each property is optional, and a null value leaves it unchanged. Unlike
        /// ChangeProjectLockedState, this method uses Guid.TryParse, so a malformed id ends in the
        /// "Instance not found" exception rather than FormatException.
        /// </summary>
        public void UpdateInstalledProjectProperties(string instanceId, UpdateInstalledProjectPropertiesChange change)
        {
            if (_modpackInstanceRepository.TryGet(instanceId, out var modpackInstance))
            {
                var projectInstance = modpackInstance.InstalledProjects.FirstOrDefault(p => p.InstanceID.ToString() == change.ProjectId);
                if (projectInstance is null)
                {
                    _logger.Error($"Project {change.ProjectId} not found for modpack instance {instanceId}");
                    throw new Exception($"Project {change.ProjectId} not found for modpack instance {instanceId}");
                }

                // FilePaths alone do not set hasChanges, so a change that updates only file paths
                // publishes no event.
                var hasChanges = false;
                if (change.FilePaths != null)
                {
                    projectInstance.SetFilePaths(change.FilePaths);
                }

                if (change.IsEnabled != null)
                {
                    // For game 432, the enabled state is encoded in the file name by adding or
                    // removing a ".disabled" suffix. Any existing suffix is removed first, so
                    // repeated calls never stack it. For example, "a.jar.disabled" becomes "a.jar"
                    // when enabled and stays "a.jar.disabled" when disabled.
                    if (projectInstance.GameId is 432 && projectInstance.FileNameOnDisk is not null)
                    {
                        // string.Replace removes every occurrence, not only a trailing one. For
                        // example, "x.disabled.jar" becomes "x.jar" whether the mod is enabled or
                        // disabled, and when disabled it then gains a trailing ".disabled".
                        var fileNameOnDisk = projectInstance.FileNameOnDisk.Replace(".disabled", string.Empty);
                        projectInstance.FileNameOnDisk =  change.IsEnabled.Value ? fileNameOnDisk : fileNameOnDisk + ".disabled";
                    }

                    // The enabled flag is set for every game, after any rename.
                    projectInstance.SetIsEnabled((bool)change.IsEnabled);
                    hasChanges = true;
                }

                if (change.IsLocked != null)
                {
                    projectInstance.SetIsLocked((bool)change.IsLocked);
                    hasChanges = true;
                }

                if (hasChanges)
                {
                    // One event covers all changes in this call, even when both IsEnabled and
                    // IsLocked were set.
                    _eventBusService.Publish(new ProjectInstanceChangedEvent(projectInstance, instanceId, InstanceType.ModpackInstance));
                }
            }
            else if (Guid.TryParse(instanceId, out var gameInstanceId) && _gameInstanceRepository.TryGet(gameInstanceId, out var gameInstance))
            {
                // The game-instance branch finds the mod by installed id and applies the same
                // optional fields. Only the IsEnabled change publishes an event, and nothing is
                // saved here.
                var installedMod = gameInstance.GetInstalledModByID(change.ProjectId);
                if (installedMod is null)
                {
                    _logger.Error($"Project '{change.ProjectId}' not found for instance '{instanceId}'.");
                    throw new Exception($"Project '{change.ProjectId}' not found for instance '{instanceId}'.");
                }
                
                if (change.FilePaths != null)
                {
                    installedMod.SetFilePaths(change.FilePaths);
                }

                if (change.IsEnabled != null)
                {
                    if (installedMod.GameID is 432 && installedMod.FileNameOnDisk is not null)
                    {
                        var fileNameOnDisk = installedMod.FileNameOnDisk.Replace(".disabled", string.Empty);
                        installedMod.FileNameOnDisk = change.IsEnabled.Value ? fileNameOnDisk : fileNameOnDisk + ".disabled";
                        // For game instances, the renamed file is synced to the local
                        // installed-file record before the enabled flag changes.
                        installedMod.SyncLocalInstalledFile();
                    }
                    installedMod.SetIsEnabled((bool)change.IsEnabled);
                    // The event names UpdateIsEnabled as its reason; file-path and lock changes on
                    // game instances publish nothing.
                    _eventBusService.Publish(new ModInstanceChangedEvent(installedMod, InstalledModChangedReason.UpdateIsEnabled));
                }

                if (change.IsLocked != null)
                {
                    // Setting the lock on a game-instance mod raises no event from this method.
                    installedMod.SetIsLocked((bool)change.IsLocked);
                }
                
            }
            else
            {
                _logger.Error($"Instance '{instanceId}' not found.");
                throw new Exception($"Instance '{instanceId}' not found.");
            }

        }
        #endregion

        #region Misc

        /// <summary>
        /// Returns Success false only for an unknown or malformed id or an unexpected exception. A
        /// failed prerequisite still returns Success true, carrying the reason.
        /// </summary>
        public CommonAddonResponse CheckGamePrerequisites(string gameInstanceGuid)
        {
            // Modpacks have no prerequisites to check.
            if (_modpackInstanceRepository.TryGet(gameInstanceGuid, out var _))
            {
                return new()
                {
                    Success = true
                };
            }

            try
            {
                // The Guid constructor throws FormatException for a malformed id, which the outer
                // catch turns into Success false.
                if(!_gameInstanceRepository.TryGet(new Guid(gameInstanceGuid), out var gameInstance))
                {
                    return new()
                    {
                        Success = false,
                        Error = $"Game instance {gameInstanceGuid} not found in database"
                    };
                }

                if (gameInstance is null)
                {
                    return new()
                    {
                        Success = false,
                        Error = $"Game instance {gameInstanceGuid} not found in database"
                    };
                }

                try
                {
                    // Uses the instance's game type to choose a detector and its install path as
                    // the place to check.
                    CheckGamePrerequisites(gameInstance.GameTypeID, gameInstance.InstallPath);
                }
                catch (PrerequisiteFailedException e)
                {
                    // A failed prerequisite is still reported as Success, with the reason passed
                    // back in Error and ErrorCode, so the caller can warn without treating it as
                    // an error.
                    return new()
                    {
                        Success = true,
                        Error = e.Message,
                        ErrorCode = (OperationErrorReason)e.Reason
                    };
                }

                return new()
                {
                    Success = true
                };
            }
            catch (Exception e)
            {
                // Any exception other than PrerequisiteFailedException, from the detector factory
                // or Detect, ends up here.
                _logger.Error(e, $"CheckGamePrerequisites: {e.Message}");
                return new()
                {
                    Success = false,
                    Error = e.Message
                };
            }
        }
        #endregion
        #region Private

        #region Install Project
        /// <summary>
        /// Returns the mod ids whose install did not report success. Null or empty input returns an
        /// empty array without touching the repository.
        /// </summary>
        public async Task<int[]> InstallProjectsAsync(string gameInstanceGuid, IReadOnlyList<ModFilePair> files, InstallSource installSource)
        {
            // Nothing is cached and no repository is touched for empty input.
            if (files is null || files.Count == 0)
            {
                return Array.Empty<int>();
            }

            // cache files in the database
            await _projectRepository.UpdateProjectsAndFilesAsync(files);

            // check if this is a modpack
            var isModpack = _modpackInstanceRepository.TryGet(gameInstanceGuid, out _);

            // The ids keep input order, and a mod id that appears twice in files and fails twice
            // is listed twice.
            var failed = new List<int>();

            // Files are installed one at a time, and each install is awaited. The modpack/game
            // decision is made once before the loop, so every file goes down the same path.
            foreach (var file in files)
            {
                // install mod
                CommonAddonResponse response;
                // Game instances are always installed with update false here, with the caller's
                // install source.
                if (isModpack)
                    response = await InstallProjectToModpackAsync(gameInstanceGuid, file.ModId, file.FileId, installSource);
                else
                    response = await InstallOrUpdateModAsync(gameInstanceGuid, file.ModId, file.FileId, false, installSource);

                
                // A null response counts as a failure here.
                if (response is not { Success: true })
                {
                    failed.Add(file.ModId);
                }
            }

            // An empty array means every file reported success. It does not mean the installs have
            // finished, only that each was queued and tracked without error.
            return failed.ToArray();
        }

        /// <summary>
        /// Resolves the instance and then the requested file and project details. It queues one job
        /// that creates the install or update task and registers it with the tracker. Any
        /// exception, including a malformed Guid or a null task, is logged and returned as a failed
        /// response.
        /// </summary>
        private async Task<CommonAddonResponse> InstallOrUpdateModAsync(string gameInstanceGuid, int addonId, int fileId, bool update = false, InstallSource installSource = InstallSource.Default)
        {
            try
            {
                if(!_gameInstanceRepository.TryGet(new Guid(gameInstanceGuid), out IGameInstance gameInstance))
                {
                    // An unknown game instance yields a null response rather than a failure.
                    // Callers such as InstallProjectsAsync treat null as failed, and
                    // UpdateAllModsAsync counts it as a failed mod.
                    return null;
                }

                if (gameInstance is null)
                {
                    throw new Exception($"Game instance {gameInstanceGuid} not found in database.");
                }

                // A fileId of -1 means no specific file is requested, so a null file is passed on
                // to the install or update call.
                var file = fileId == -1 ? null : _projectRepository.GetAddonFileById(addonId, fileId);
                // The project is fetched only to supply a name, thumbnail and author to the
                // tracker; a null project leaves those values null.
                var project = await _projectRepository.GetProjectByIdAsync(addonId);
                var executionQueue = _gameInstanceExecutionQueueRepository.GetOrCreate(gameInstanceGuid);
                // Enqueue runs the job on the per-instance execution queue, so installs and
                // updates for one instance never overlap. The await waits for the queued job, so
                // an exception thrown inside it is caught below and turned into a failed response.
                await executionQueue.Enqueue(async () =>
                {
                    // Updates use the synchronous UpdateAddOn and installs the awaited
                    // InstallProjectAsync. The update path takes no install source.
                    var installTask = update
                        ? gameInstance.UpdateAddOn(addonId, file, false)
                        : await gameInstance.InstallProjectAsync(addonId, file, false, installSource);
                    if (installTask is null)
                    {
                        var action = update ? "update" : "install";
                        // A null task is turned into an exception so that it becomes a failed
                        // response through the outer catch.
                        throw new Exception($"fail to create {action} task for game {gameInstance}");
                    }

                    // The tracker gets the task's own operation id, the game-instance collection,
                    // and Update or Install depending on the flag. It is awaited inside the queued
                    // job.
                    await _addonsInstallTaskTracker
                        .TrackProjectInstallAsync(
                            new ProjectOperationContext(
                                installTask.OperationContext.OperationId,
                                new ProjectCollection(gameInstanceGuid, InstanceType.GameInstance),
                                gameInstance.GameTypeID,
                                addonId,
                                fileId,
                                update ? ProjectOperationType.Update : ProjectOperationType.Install,
                                ProjectType.Unknown,
                                project?.Name,
                                project?.DefaultAttachment?.ThumbnailUrl,
                                project?.PrimaryAuthor?.Name),
                            installTask,
                            update);
                });

                // Success is returned once the queued job, including the tracking call, has
                // completed without throwing.
                return new CommonAddonResponse() { Success = true };
            }
            catch (Exception e)
            {
                _logger.Error(e, $"InstallOrUpdteAddon: {e.Message}");
                // The error text is the full exception message, and unlike the modpack path no
                // ErrorCode is set here.
                return new CommonAddonResponse() { Success = false, Error = e.GetFullExceptionMessage() };
            }
        }
        
        /// <summary>
        /// Both install and update go through the install service's InstallProjectAsync; the update
        /// flag only changes the operation type recorded by the tracker. The display data sent to
        /// the tracker comes from the modpack itself, not from the project.
        /// </summary>
        private async Task<CommonAddonResponse> InstallOrUpdateProjectInModpackAsync(string modpackId, int addonId, int fileId, bool update = false, InstallSource installSource = InstallSource.Default)
        {
            try
            {
                // The modpack id keys the same execution queue repository used for game instances,
                // so modpack jobs are serialised per modpack in the same way.
                var executionQueue = _gameInstanceExecutionQueueRepository.GetOrCreate(modpackId);
                await executionQueue.Enqueue(async () =>
                {
                    // The modpack is looked up inside the queued job, so its state is read only
                    // after earlier jobs on this queue have finished.
                    var modpackInstance = _modpackInstanceRepository.GetModpack(modpackId);
                    if(modpackInstance is null)
                    {
                        throw new Exception($"Modpack instance '{modpackId}' not found in database.");
                    }
                    // The caller's install source is passed on; updates use the default one.
                    var installTask = await _projectInstallService.InstallProjectAsync(modpackId, addonId, fileId, installSource);
                    if (installTask is null)
                    {
                        // A null task becomes an exception that the outer catch reports as a
                        // failed response.
                        throw new Exception($"fail to create install task for modpack {modpackId}");
                    }

                    await _addonsInstallTaskTracker
                        .TrackProjectInstallAsync(
                            new ProjectOperationContext(
                                installTask.OperationContext.OperationId,
                                new ProjectCollection(modpackId, InstanceType.ModpackInstance),
                                (int)modpackInstance.GameId,
                                addonId,
                                fileId,
                                update ? ProjectOperationType.Update : ProjectOperationType.Install,
                                ProjectType.Unknown,
                                modpackInstance?.Name,
                                modpackInstance?.ProfileImagePath,
                                modpackInstance?.Authors?.FirstOrDefault()?.Name),
                            installTask,
                            update);
                });

                return new CommonAddonResponse() { Success = true };
            }
            catch (Exception e)
            {
                _logger.Error(e, $"InstallOrUpdateAddon: {e.Message}");
                // DiskFull is reported when the exception is a NotEnoughSpaceOnDiskException, is
                // recognised as a disk-full error, or is an InstallTaskFailedException whose
                // result is DiskFull. Any other failure keeps ErrorCode at Success with Success
                // false, so callers must check Success first.
                return new CommonAddonResponse { Success = false, Error = e.Message, ErrorCode = e is NotEnoughSpaceOnDiskException || Utility.IsExceptionIsDiskFull(e) || e is InstallTaskFailedException { Result: OperationErrorReason.NotEnoughSpaceOnTheDisk } ? OperationErrorReason.NotEnoughSpaceOnTheDisk : OperationErrorReason.NoError };
            }
        }
        #endregion
        /// <summary>
        /// Works like the game-instance Update All but applies no category filter. Projects with
        /// IncludeInUpdateAll off are skipped, and failed names and disk-full status are gathered
        /// the same way.
        /// </summary>
        private async Task<CommonAddonResponse> UpdateAllProjectsInModpackAsync(ModpackInstance modpackInstance)
        {
            try
            {
                var modsList = new List<string>();
                var isDiskFull = false;
                // ToArray copies the filtered list, so changes to InstalledProjects made by the
                // updates do not affect this loop.
                var installedProjects = modpackInstance.InstalledProjects.Where(project => project.IncludeInUpdateAll).ToArray();
                foreach (var installedProject in installedProjects)
                {
                    // Projects are updated one at a time. Locked projects are skipped inside
                    // UpdateProjectInModpackAsync and count as successes.
                    var response = await UpdateProjectInModpackAsync(modpackInstance.Id, installedProject.ModID, installedProject.LatestFile.Id);
                    // A null response or Success false counts as a failure, while a locked
                    // project's skip counts as a success.
                    if (response?.Success != true)
                    {
                        modsList.Add(installedProject.Name);
                        isDiskFull = isDiskFull || response?.ErrorCode == OperationErrorReason.NotEnoughSpaceOnTheDisk;
                    }
                }

                if (modsList.Count == 0)
                {
                    return new CommonAddonResponse { Success = true };
                }
                else
                {
                    string error = $"Failed to update {string.Join(", ", modsList)}";
                    _logger.Error($"UpdateAllAddons(): {error} in modpack {modpackInstance.Id}");
                    // As in the game-instance version, only disk-full failures get an ErrorCode;
                    // other failures carry the names in Error alone.
                    return new CommonAddonResponse { Success = false, Error = error, ErrorCode = isDiskFull ? OperationErrorReason.NotEnoughSpaceOnTheDisk : OperationErrorReason.NoError };
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, $"UpdateAllAddons(): {e.Message}");
                return new CommonAddonResponse { Success = false, Error = e.Message };
            }
        }
        #region Prerequisites
        /// <summary>
        /// Signals failure only by throwing from Detect. Returning normally means the prerequisites
        /// passed. The public overload turns PrerequisiteFailedException into a warning and any
        /// other exception into a failure.
        /// </summary>
        private void CheckGamePrerequisites(int gameTypeID, string installPath)
        {
            IGamePrerequisiteDetector detector = _gamePrerequisiteDetectorFactory.Create((GameId)gameTypeID);
            // Games without a detector have no prerequisites, and the check passes.
            if (detector == null)
            {
                return;
            }
            // The install path is handed to the detector as given, without any check here that it
            // exists.
            detector.Detect(installPath);
        }
        #endregion

        /// <summary>
        /// Started by Initialize without being awaited, it asks the repository to validate
        /// initialization for instances of type AddonGameInstance.
        /// </summary>
        private async Task InitializeInternalAsync()
        {
            await _gameInstanceRepository.ValidateInitializationByTypeAsync(typeof(AddonGameInstance));
        }
        #endregion
    }
}
