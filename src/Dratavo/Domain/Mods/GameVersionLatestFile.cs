/*
 * Records, for one combination of game version string, flavor and mod loader, the id and release
 * type of a project file; Mod.GameVersionLatestFiles holds a list of these. All values are fixed
 * at construction, and because the parameterless constructor is private, other code must supply
 * every value.
 */
using Dratavo.Domain.Minecraft.ModLoader;
using Dratavo.Domain.Mods.Files;

namespace Dratavo.Domain.Mods
{
    public class GameVersionLatestFile
    {
        private GameVersionLatestFile()
        {

        }

        public GameVersionLatestFile(string gameVersion, int projectFileID, ProjectFileReleaseType fileType,
            string gameVersionFlavor, ModLoaderType modLoader)
        {
            GameVersion = gameVersion;
            ProjectFileId = projectFileID;
            FileType = fileType;
            GameVersionFlavor = gameVersionFlavor;
            ModLoader = modLoader;
        }

        public string GameVersion { get; private set; }

        public int ProjectFileId { get; private set; }

        public ProjectFileReleaseType FileType { get; private set; }

        public string GameVersionFlavor { get; private set; }

        public ModLoaderType ModLoader { get; private set; }
    }
}
