using System.Collections.Generic;
using Dratavo.Radium.Addons;
using Dratavo.Domain.Mods;
using Dratavo.Domain.Mods.Files;
using Dratavo.Domain.Minecraft.ModLoader;

namespace Dratavo.Radium.Mods
{
    /// <summary>
    /// Finds newer files for installed mods and updates their status to match.
    /// </summary>
    public interface IModUpdateService
    {
        /// <summary>
        /// Checks for mod updates and updates the status based on what it finds
        /// </summary>
        void CheckForUpdates(IGameInstance gameInstance);

        /// <summary>
        /// Checks for mod updates and updates the status based on what it finds
        /// </summary>
        void CheckForUpdates(IEnumerable<AddonInstance> modInstances);

        /// <summary>
        /// Checks for mod updates and updates the status based on what it finds
        /// </summary>
        void CheckForUpdates(AddonInstance modInstance);

        /// <summary>
        /// Picks the newest suitable file for an installed mod within the given game instance.
        /// </summary>
        ModFile GetLatestModFile(IGameInstance gameInstance, AddonInstance modInstance);

        /// <summary>
        /// Picks the newest file by release type, game version and loader; gameVersionTypeId
        /// defaults to null and loaderType to Any.
        /// </summary>
        ModFile GetLatestModFile(IGameInstance gameInstance, Mod addon, ProjectFileReleaseType releasePreference, string gameVersion, bool alternatePreference, bool acceptAny, int? gameVersionTypeId = null, ModLoaderType loaderType = ModLoaderType.Any);
    }
}
