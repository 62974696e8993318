/*
 * Looks up the latest Forge file of a fixed project for a game instance and hands it to the
 * fake-download service. If the lookup returns nothing, it logs an error and stops, so
 * DownloadAsync is only reached with a non-null file.
 */
using Dratavo.Domain.Minecraft.ModLoader;
using Dratavo.Domain.Mods;
using Dratavo.Domain.Mods.Files;
using Dratavo.Logging;
using System.Threading.Tasks;
using static Dratavo.Radium.Minecraft.InstallTasks.MinecraftInstallTaskHelper;

namespace Dratavo.Radium.Minecraft
{
	internal class FakeLuxorProjectDownloadService : IFakeLuxorProjectDownloadService
	{
		private readonly ILogger _logger;
		private readonly IProjectFakeDownloadService _projectFakeDownloadService;

		public FakeLuxorProjectDownloadService(ILogger logger, IProjectFakeDownloadService projectFakeDownloadService)
		{
			_logger = logger;
			_projectFakeDownloadService = projectFakeDownloadService;
		}

		public async Task FakeDownloadForgeLuxorProject(MinecraftGameInstance instance)
		{
			// The project number and Forge loader type are hard-coded, so every instance gets the
			// same project looked up.
			var luxorFile = await GetLatestModFileAsync(instance, 890573, ModLoaderType.Forge, latestFilesOnly: true);

			// Returning here keeps a null file from being passed to DownloadAsync.
			if (luxorFile == null)
			{
				_logger.Error("Unable to get Luxor file", null);
				return;
			}

			await _projectFakeDownloadService.DownloadAsync(luxorFile, null);
		}
	}
}
