/*
 * Holds one game version string, its flavor and mod loader, linked to a project file id and
 * release type. Every property has a private setter and is filled once by the public constructor.
 */
namespace Dratavo.Domain.Projects
{
    using Dratavo.Domain.Minecraft.ModLoader;
    using Dratavo.Domain.Projects.Files;

    public class GameVersionLatestFile
    {
        /// <summary>
        /// Being private, this constructor leaves outside code only the five-argument constructor;
        /// it leaves the strings null and the other values at their defaults.
        /// </summary>
        private GameVersionLatestFile()
        {
        }

        public GameVersionLatestFile(string gameVersion, int projectFileID, ProjectFileReleaseType fileType, string gameVersionFlavor, ModLoaderType modLoader)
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
