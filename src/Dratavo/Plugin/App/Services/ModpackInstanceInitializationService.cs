/*
 * Runs start-up work for modpack and Minecraft game instances in two independent stages, each in
 * its own try so a failure is logged and the next stage still runs. The first asks
 * IProjectUpdateService to check every stored modpack for updates. The second refreshes the
 * projects behind the Minecraft instances' modpack project IDs, then validates each instance's
 * addon disabled state and, when the phasing flag and network allow, scans for untracked mod
 * files.
 */
using Dratavo.Domain.Modpacks;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Settings;
using Dratavo.Games.Minecraft;
using Dratavo.Logging;
using Dratavo.Radium;
using Dratavo.Radium.Games.Instance;
using Dratavo.Radium.Mods;
using Dratavo.Server.Communication.Networking;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Dratavo.Plugin.App.Services
{
    internal class ModpackInstanceInitializationService : IModpackInstanceInitializationService
    {
        public ModpackInstanceInitializationService(ILogger logger, IGameInstanceRepository gameInstanceRepository, IModpackInstanceRepository modpackInstanceRepository, IProjectUpdateService projectUpdateService, IProjectRepository projectRepository, IGameInstanceService gameInstanceService, INetworkManager networkManager, ISettingsRepository settingsRepository)
        {
            _logger = logger;
            _gameInstanceRepository = gameInstanceRepository;
            _modpackInstanceRepository = modpackInstanceRepository;
            _projectUpdateService = projectUpdateService;
            _projectRepository = projectRepository;
            _gameInstanceService = gameInstanceService;
            _networkManager = networkManager;
            _settingsRepository = settingsRepository;
        }

        public async Task Initialize()
        {
            _logger.Info("Initializing Modpack instances.");

            try
            {
                var modpacks = _modpackInstanceRepository.GetAll();
                await _projectUpdateService.CheckForModpacksUpdatesAsync(modpacks);
            }
            catch (Exception error)
            {
                _logger.Error(error, "An error occurred while initializing Modpack instances.");
            }

            try
            {
                var gameInstances = _gameInstanceRepository.GetAllOfType<MinecraftGameInstance>();
                // Duplicates are removed so each project is refreshed once; instances with IDs 5,
                // 5 and 7 request only 5 and 7.
                var modpackProjectIDs = gameInstances.Select(g => g.ModpackProjectID).Distinct();
                // If this refresh throws, the per-instance loop below is skipped for every
                // instance.
                await _projectRepository.UpdateProjectsAsync(modpackProjectIDs.ToArray(), true);
                // Both per-instance steps catch their own errors, so one failing instance does not
                // stop the rest.
                foreach (var gameInstance in gameInstances)
                {
                    SafeValidateInstalledAddonsDisabledState(gameInstance);
                    SafeScanUntrackedModFiles(gameInstance);
                }
            }
            catch (Exception error)
            {
                _logger.Error(error, "An error occurred while initializing Minecraft Modpack instances.");
            }
        }

        private void SafeValidateInstalledAddonsDisabledState(IGameInstance gameInstance)
        {
            // Instances of other types are passed over; errors here are logged through the static
            // Logger rather than the injected one.
            if (gameInstance is MinecraftGameInstance minecraftGameInstance)
            {
                try
                {
                    minecraftGameInstance.ValidateInstalledAddonsDisabledState();
                }
                catch (Exception exception)
                {
                    Logger.Error("Failed to validate addons disabled state", exception);
                }
            }
        }

        private void SafeScanUntrackedModFiles(IGameInstance gameInstance)
        {
            // Runs only when the MinecraftLocalMods phasing flag is true and the network manager
            // does not report offline; a null PhasingSettings or flag counts as off.
            if (_settingsRepository.PhasingSettings?.MinecraftLocalMods != true || _networkManager.IsOnline == false)
            {
                return;
            }

            try
            {
                _gameInstanceService.ScanUntrackedModFiles(gameInstance);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"Failed to scan untracked mod files of {gameInstance.Name}");
            }
        }

        private readonly ILogger _logger;
        private readonly IGameInstanceRepository _gameInstanceRepository;
        private readonly IModpackInstanceRepository _modpackInstanceRepository;
        private readonly IProjectUpdateService _projectUpdateService;
        private readonly IProjectRepository _projectRepository;
        private readonly IGameInstanceService _gameInstanceService;
        private readonly INetworkManager _networkManager;
        private readonly ISettingsRepository _settingsRepository;
    }
}
