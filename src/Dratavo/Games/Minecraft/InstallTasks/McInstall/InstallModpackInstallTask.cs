/*
 * Installs a chosen modpack file into a Minecraft instance as one parent task. It looks up the
 * file, runs the addon install as a child task and stores that result as the instance's
 * InstalledModpack. It then runs the modpack installer chosen for that modpack, removes
 * blacklisted files, initializes the instance and writes the options file. The order matters
 * because picking the installer reads the InstalledModpack set by the first child.
 */
using Dratavo.Domain.Projects;
using Dratavo.Games.Minecraft.Installers;
using Dratavo.Radium;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Games.Instance;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Modpacks.InstallTasks;
using System.Threading.Tasks;

namespace Dratavo.Games.Minecraft.InstallTasks.McInstall
{
    public class InstallModpackInstallTask : BaseModpackInstallTask
    {
        private readonly IProjectRepository _projectRepository;
        private readonly IGameInstanceService _gameInstanceService;
        private readonly IModpackOptionsService _modpackOptionsService;
        private readonly MinecraftGameInstance _instance;
        private readonly Project _project;
        private readonly int _fileId;

        public InstallModpackInstallTask(IInstallTask parentTask, IProjectRepository projectRepository, IGameInstanceService gameInstanceService,
            IModpackOptionsService modpackOptionsService, MinecraftGameInstance instance, Project project, int fileId, string operationId = null)
            : base(parentTask, operationId)
        {
            _projectRepository = projectRepository;
            _gameInstanceService = gameInstanceService;
            _modpackOptionsService = modpackOptionsService;
            _instance = instance;
            _project = project;
            _fileId = fileId;
        }

        protected override async Task<object> OnRunAsync()
        {
            // A failed lookup gives null, which becomes a WebClientNetworkException;
            // McInstallFailure classifies that type as a network issue.
            var file = _projectRepository.GetAddonFileById(_project.Id, _fileId, false)
                ?? throw new WebClientNetworkException(new System.Exception($"ModpackInstallTask - Unable to get file: AddonId: {_project.Id}, FileID: {_fileId}"));

            var addonInstallTask = _instance.CreateAddonInstallTask(this, new ProjectAdapter(_project), file, _instance.InstallDirectory);

            // The modpack has to be installed at this stage so that the required properties are set, for example LandeZoProject.
            _instance.InstalledModpack = (AddonInstance)await RunChildAsync(addonInstallTask);

            // The provider is chosen from InstalledModpack, so this must run after the assignment
            // above.
            var installer = ModpackInstallerProvider.GetProvider(this, _instance, _instance.InstallDirectory, null, _instance.InstalledModpack);

            await RunChildAsync(installer);

            await _instance.RemoveBlacklistedFilesAsync();

            _gameInstanceService.InitializeInstance(_instance);

            // Writing the options file is best effort: a failure is only logged, and the install
            // still counts as complete.
            try
            {
                _modpackOptionsService.CreateOptionsFile(_instance);
            }
            catch (System.Exception e)
            {
                Logger.Error("An error has occurred while trying to save the options.txt file. Error: " + e.Message);
            }

            // The task has no result value; its effects are on the instance.
            return null;
        }
    }
}
