/*
 * Looks up the newest Forge file of the project identified by AddonConstants.kForgeLuxorProject
 * for one Minecraft instance and passes it to the injected project download service. If no file is
 * found, it logs an error and returns without downloading.
 */
using Dratavo.Domain.Minecraft.ModLoader;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Games.Minecraft.InstallTasks;
using Dratavo.Logging;
using Dratavo.Radium.Addons;
using System;
using System.Threading.Tasks;

namespace Dratavo.Games.Minecraft
{
    internal class FakeLuxorProjectDownloadService : IFakeLuxorProjectDownloadService
    {
        private readonly ILogger _logger;

        private readonly Domain.Projects.IProjectFakeDownloadService _projectFakeDownloadService;

        public FakeLuxorProjectDownloadService(ILogger logger, Domain.Projects.IProjectFakeDownloadService projectFakeDownloadService)
        {
            _logger = logger;
            _projectFakeDownloadService = projectFakeDownloadService;
        }

        public async Task FakeDownloadForgeLuxorProject(MinecraftGameInstance instance)
        {
            // Only a null result is handled here. Any exception thrown by the helper propagates
            // out of this awaited call to the caller.
            ProjectFile luxorFile = await MinecraftInstallTaskHelper.GetLatestModFileAsync(instance, AddonConstants.kForgeLuxorProject, ModLoaderType.Forge, true);

            if (luxorFile == null)
            {
                _logger.Error("Unable to get Luxor file");
                return;
            }
            await _projectFakeDownloadService.DownloadAsync(luxorFile, null);
        }
    }
}
