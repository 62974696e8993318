/*
 * Finds the newest suitable file of a mod for a game instance. It loads the project, asks the
 * repository to refresh its files, and loads the project again so the refreshed files are visible.
 * The mod update service then picks a file using the instance's preferred release type, game
 * version and version-filter setting, plus the given mod loader.
 */
using System;
using System.Threading.Tasks;
using Dratavo.Domain.Games;
using Dratavo.Domain.Minecraft.ModLoader;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Radium.Core;


namespace Dratavo.Games.Minecraft.InstallTasks
{
    internal class MinecraftInstallTaskHelper
    {
        public static async Task<ProjectFile> GetLatestModFileAsync(MinecraftGameInstance instance, int modId, ModLoaderType modloader, bool fallbackToDefaultFile = true)
        {
            // Update the project files.
            var mod = await BadServiceLocator.Instance.ProjectRepository.GetProjectByIdAsync(modId);
            // This is awaited before the second fetch so that the reload sees the updated file
            // list.
            await BadServiceLocator.Instance.ProjectRepository.UpdateProjectFilesAsync(mod);

            // Get the project again after updating files with the latest files.
            mod = await BadServiceLocator.Instance.ProjectRepository.GetProjectByIdAsync(modId);

            ProjectFile modFile = BadServiceLocator.Instance.ModUpdateService.GetLatestModFile(
                mod,
                instance.PreferenceReleaseType,
                instance.GameVersion,
                false,
                fallbackToDefaultFile,
                applyGameVersionFilterOnAvailableUpdates: instance.ApplyGameVersionFilterOnAvailableUpdates,
                loaderType: modloader);

            // With fallback on, a null pick becomes the project's default file; with fallback off,
            // null is returned as is.
            return fallbackToDefaultFile ? modFile ?? mod.DefaultFile : modFile;
        }
    }
}
