/*
 * Turns an installed project on or off inside either a modpack instance or a game instance, as a
 * step run under a parent install task. The constructor captures the target IDs and desired state,
 * and OnRunAsync later resolves the instance and hands the project, its sibling installs and a
 * mods folder to the enabler service. Modpack lookup is tried first, then game lookup, and an
 * unknown instance ends in an exception.
 */
using Dratavo.Domain.Games;
using Dratavo.Domain.Modpacks;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Enabler;
using Dratavo.Logging;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Games.Instance;
using Dratavo.Radium.InstallManagement;
using System;
using System.Linq;
using System.Threading.Tasks;

#nullable enable
namespace Dratavo.Radium.Modpacks
{
    internal class ChangeProjectActiveStateTask : BaseInstallTask
    {
        /// <summary>
        /// Supplies the three injected services itself, so callers pass only the parent task, the
        /// target IDs and the desired state.
        /// </summary>
        public delegate ChangeProjectActiveStateTask Factory(IInstallTask parentInstallTask, int gameId, string instanceId, string projectInstanceId, bool enabled);

        private readonly ILogger _logger;
        private readonly IProjectEnablerService _projectEnablerService;
        private readonly IModpackInstanceRepository _modpackInstanceRepository;
        private readonly IGameInstanceRepository _gameInstanceRepository;

        private readonly int _gameId;
        private readonly string _instanceId;
        private readonly string _projectInstanceId;
        private readonly bool _enabled;

        public ChangeProjectActiveStateTask(
            IInstallTask parentInstallTask,
            ILogger logger,
            IProjectEnablerService projectEnablerService,
            IModpackInstanceRepository modpackInstanceRepository,
            IGameInstanceRepository gameInstanceRepository,
            int gameId,
            string instanceId,
            string projectInstanceId,
            bool enabled) : base(parentInstallTask, null, null)
        {
            _logger = logger;
            _projectEnablerService = projectEnablerService;
            _modpackInstanceRepository = modpackInstanceRepository;
            _gameInstanceRepository = gameInstanceRepository;
            _gameId = gameId;
            _instanceId = instanceId;
            _projectInstanceId = projectInstanceId;
            _enabled = enabled;
        }

        /// <summary>
        /// The work runs synchronously, and the returned task is already completed with a null
        /// result.
        /// </summary>
        protected override Task<object?> OnRunAsync()
        {
            _logger.Info($"Change project active state {_projectInstanceId} for modpack {_instanceId}: {_enabled}");

            // The instance ID is first used as a plain string key for modpacks, so a modpack match
            // always wins over a game instance with the same ID.
            if (_modpackInstanceRepository.TryGet(_instanceId, out var modpackInstance))
            {
                // Projects are matched by comparing the text form of InstanceID with
                // _projectInstanceId, so the two must be formatted the same way.
                var modpackProject = modpackInstance.InstalledProjects.FirstOrDefault(mod => mod.InstanceID.ToString() == _projectInstanceId);

                _projectEnablerService.ChangeProjectActiveState(
                    (GameId)_gameId,
                    modpackInstance.Id,
                    modpackProject!,
                    modpackInstance.InstalledProjects,
                    _enabled,
                    modpackInstance.ModsDirectory.FullName);
            }
            else if (_gameInstanceRepository.TryGet(Guid.Parse(_instanceId), out var gameInstance))
            {
                var installedMods = gameInstance.InstalledMods;
                var gameProject = GetProject(gameInstance);

                _projectEnablerService.ChangeProjectActiveState(
                    (GameId)_gameId,
                    _instanceId,
                    gameProject,
                    installedMods,
                    _enabled,
                    gameProject.ModFolderDir.FullName);
            }
            else
            {
                _logger.Error($"Instance '{_instanceId}' not found.");
                throw new Exception($"Instance '{_instanceId}' not found.");
            }

            return Task.FromResult<object?>(null);
        }

        /// <summary>
        /// Looks up the mod by its instance ID, logging and throwing when it is absent, so the
        /// caller never receives null.
        /// </summary>
        private AddonInstance GetProject(IGameInstance instance)
        {
            var project = instance.GetInstalledModByID(_projectInstanceId);
            if (project == null)
            {
                _logger.Error($"Project '{_projectInstanceId}' not found for instance '{instance.Guid}'.");
                throw new Exception($"Project '{_projectInstanceId}' not found for instance '{instance.Guid}'.");
            }
            return project;
        }
    }
}
