using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.Radium.Addons;
using Dratavo.Domain.Modpacks;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Domain.Minecraft.ModLoader;

namespace Dratavo.Radium.Mods
{
    /// <summary>
    /// Finds newer files for mods and modpacks and keeps update counts current.
    /// </summary>
    public interface IProjectUpdateService
    {
        /// <summary>
        /// Updates caches, timestamps, and update counts for the entire instance.
        /// </summary>
        Task CheckForUpdatesAsync(IGameInstance gameInstance, bool invalidateCache = false);

        /// <summary>
        /// Updates caches, timestamps, and update counts for a specific group of mods.
        /// </summary>
        Task CheckForUpdatesAsync(IEnumerable<AddonInstance> modInstances);

        /// <summary>
        /// Checks one mod; pass forceUpdate as true to check again even if a check has already been
        /// done.
        /// </summary>
        void CheckForUpdates(AddonInstance modInstance, bool forceUpdate = false);

        /// <summary>
        /// Checks each installed modpack for updates.
        /// </summary>
        Task CheckForModpacksUpdatesAsync(IEnumerable<ModpackInstance> installedModpacks);

        /// <summary>
        /// Returns the latest mod file for a given project file and user preferences relevant to the mod file's game instance.
        /// </summary>
        ProjectFile GetLatestModFile(IGameInstance gameInstance, AddonInstance modInstance, bool forceUpdate = false);

        /// <summary>
        /// Returns the latest mod file for a given project file category and filter parameters.
        /// </summary>
        ProjectFile GetLatestModFile(Project addon, ProjectFileReleaseType releasePreference, string gameVersion, bool alternatePreference, bool acceptAny, 
            bool applyGameVersionFilterOnAvailableUpdates = false, int? gameVersionTypeId = null, ModLoaderType loaderType = ModLoaderType.Any);
    }
}
