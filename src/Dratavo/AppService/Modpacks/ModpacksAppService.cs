/*
 * Exposes modpack instance operations behind one service. Installs and launches are wrapped as
 * tasks and queued on the addon install task manager. Property changes first validate the name.
 * They then go to the modpack properties service when the modpack repository knows the id, or to
 * the custom profile service when only the game instance repository does. Project enable or
 * disable runs its task at once and then saves whichever repository holds the instance.
 */
using Dratavo.AppService.Mods;
using Dratavo.AppService.Minecraft.Errors;
using Dratavo.AppService.Minecraft.Profile;
using FenlaLia.Contract.Modpack;
using Dratavo.Radium.Modpacks;
using Dratavo.Radium.Modpacks.InstallTasks;
using Dratavo.Domain.Modpacks;
using Dratavo.Domain.Minecraft.Profile;
using Dratavo.Domain.Operation;
using Dratavo.Logging;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Modpacks.Delete;
using Dratavo.Radium.Games.Instance;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.Domain.Modpacks.Export;
using ExportModpackItemModel = Dratavo.Radium.Modpacks.Models.ExportModpackItemModel;

namespace Dratavo.AppService.Modpacks
{
    class ModpacksAppService : IModpacksAppService
    {
        private readonly ILogger _logger;
        private readonly ICustomProfileNameValidator _customProfileNameValidator;
        private readonly IModpackPropertiesService _modpackPropertiesService;
        private readonly IModpacksDeletionService _modpacksDeletionService;
        private readonly IModpackTaskFactory _modpackInstallTaskFactory;
        private readonly ILaunchModpackTaskFactory _launchModpackTaskFactory;
        private readonly ICancellationService _cancellationService;
        private readonly IModpackInstanceRepository _modpackInstanceRepository;
        private readonly IGameInstanceRepository _gameInstanceRepository;
        private readonly ICustomProfileAppService _customProfileAppService;
        /// <summary>
        /// This is the provider's addon install task manager, so modpack installs and launches are
        /// queued on that same manager.
        /// </summary>
        private readonly InstallTaskManager _modpackInstanceInstallTaskManager;
        private readonly IChangeProjectActiveStateTaskFactory _changeProjectActiveStateTaskFactory;
        private readonly IModpacksExportService _modpacksExportService;

        public ModpacksAppService(
            ILogger logger,
            ICustomProfileNameValidator customProfileNameValidator,
            IModpackPropertiesService modpackPropertiesService,
            IModpacksDeletionService modpacksDeletionService,
            IModpackTaskFactory modpackInstallTaskFactory,
            ILaunchModpackTaskFactory launchModpackTaskFactory,
            IInstallTaskManagerProvider installTaskManagerProvider,
            ICancellationService cancellationService,
            IModpackInstanceRepository modpackInstanceRepository,
            IGameInstanceRepository gameInstanceRepository,
            ICustomProfileAppService customProfileAppService,
            IChangeProjectActiveStateTaskFactory changeProjectActiveStateTaskFactory,
            IModpacksExportService modpacksExportService)
        {
            _modpacksExportService = modpacksExportService;
            _changeProjectActiveStateTaskFactory = changeProjectActiveStateTaskFactory;
            _logger = logger;
            _customProfileNameValidator = customProfileNameValidator;
            _modpackPropertiesService = modpackPropertiesService;
            _modpacksDeletionService = modpacksDeletionService;
            _modpackInstallTaskFactory = modpackInstallTaskFactory;
            _launchModpackTaskFactory = launchModpackTaskFactory;
            _modpackInstanceInstallTaskManager = installTaskManagerProvider.AddonInstallTaskManager;
            _cancellationService = cancellationService;
            _modpackInstanceRepository = modpackInstanceRepository;
            _gameInstanceRepository = gameInstanceRepository;
            _customProfileAppService = customProfileAppService;
        }

        public async Task<ExportModpackItemModel> GetExportTreeAsync(string modpackId)
        {
            // An unknown id throws ModpackNotFoundException before the export service is called.
            // The stored game id is cast to int for that call.
            var modpackInstance = _modpackInstanceRepository.GetModpack(modpackId) ?? throw new ModpackNotFoundException(modpackId);
            return ToExportModpackItemModel(await _modpacksExportService.GetExportTreeAsync((int)modpackInstance.GameId, modpackId));
        }

        /// <summary>
        /// Recursive: each child is converted the same way down the tree. A null Children stays
        /// null instead of becoming an empty array.
        /// </summary>
        private static ExportModpackItemModel ToExportModpackItemModel(ExportModpackItem item) =>
            new ExportModpackItemModel(item.Name, item.Path, item.IsSelected, item.IsDisabled, item.IsValid, item.IsUnknown, item.Children?.Select(ToExportModpackItemModel).ToArray());

        public void LaunchModpack(string modpackId, string gameInstanceId)
        {
            // Returns once the task is queued. Neither id is looked up or checked in this method.
            var task = _launchModpackTaskFactory.LaunchModpackTask(null, modpackId, gameInstanceId);
            _modpackInstanceInstallTaskManager.Enqueue(task);
        }

        public void ChangeModpackProperties(string modpackId, UpdateModpackPropertiesRequest request)
        {
            var name = request.Name;
            // A null or empty name skips validation, so a request that changes only other
            // properties is not rejected. A non-empty invalid name throws before any lookup.
            if(!string.IsNullOrEmpty(name))
            {
                var validName = _customProfileNameValidator.IsValidate(name);
                if(!validName)
                {
                    throw new InvalidProfileNameException(name);
                }
            }

            // The modpack repository is checked first. An id it doesn't hold but the game instance
            // repository does is treated as a custom profile, and that profile receives the whole
            // request.
            var modpackInstance = _modpackInstanceRepository.GetModpack(modpackId);
            if (modpackInstance != null)
            {
                _modpackPropertiesService.ChangeProfileOptions(
                    modpackId,
                    request.ProfileImagePath,
                    request.Name,
                    request.GroupId,
                    request.PlayedCount,
                    request.LastPlayed,
                    request.IsUnlocked);
            }
            else if (_gameInstanceRepository.Exists(modpackId))
            {
                _customProfileAppService.Update(modpackId, request);
            }
            else
            {
                // Reached only when neither repository knows the id.
                throw new ModpackNotFoundException(modpackId);
            }
        }

        public void CancelModpackTask(string instanceId)
        {
            // The id is handed to the cancellation service unchanged.
            _cancellationService.CancelOperation(instanceId);
        }

        public void InstallModpack(int projectId, int fileId, string operationId)
        {
            // Queued on the same task manager as launches. The operation id is passed to the
            // factory unchanged.
            _modpackInstanceInstallTaskManager.Enqueue(_modpackInstallTaskFactory.CreateInstallModpackTask(projectId, fileId, operationId));
        }

        public void ChangeProjectActiveState(int gameId, string instanceId, string projectInstanceId, bool enabled)
        {
            // Runs at once so a failure reaches the caller; then the store holding the instance is saved.
            _changeProjectActiveStateTaskFactory.ChangeProjectActiveStateTask(null, gameId, instanceId, projectInstanceId, enabled).RunImmediatelyAsync().GetAwaiter().GetResult();
            // This runs only after the task finished without throwing, because
            // GetAwaiter().GetResult() rethrows the task's own exception. An id held by the
            // modpack repository is saved there. Any other id saves the game instance repository,
            // even one that neither repository holds.
            if (_modpackInstanceRepository.TryGet(instanceId, out _))
                _modpackInstanceRepository.SaveToDisk();
            else
                _gameInstanceRepository.SaveToDisk();
        }

        public void EnableOrDisableProject(int gameId, string modpackId, int projectId, bool enabled)
        {
            // This request names the project by its project id; the task takes its instance id.
            var modpackInstance = _modpackInstanceRepository.GetModpack(modpackId) ?? throw new ModpackNotFoundException(modpackId);
            // First throws InvalidOperationException when no installed project has this ModID.
            // With duplicates, the first match wins. Example: projectId 1234 resolves to that
            // project's InstanceID, which is passed on as a string.
            var project = modpackInstance.InstalledProjects.First(p => p.ModID == projectId);
            // The modpack id serves as the instance id, both for the task and for the save that
            // follows it.
            ChangeProjectActiveState(gameId, modpackId, project.InstanceID.ToString(), enabled);
        }

        public void ChangeProfileOptions(string modpackId, string imagePath, string modpackName, bool? allowContentManagement)
        {
            // Only the image, name and content-management flag are passed, and the other three
            // options go as null. Unlike ChangeModpackProperties, this does no name validation and
            // no existence check.
            _modpackPropertiesService.ChangeProfileOptions(modpackId, imagePath, modpackName, null, null, null, allowContentManagement);
        }
    }
}
