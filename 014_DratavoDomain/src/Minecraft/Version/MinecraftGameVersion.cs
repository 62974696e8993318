using System;

namespace Dratavo.Domain.Minecraft.Version
{
    /// <summary>
    /// A Minecraft game version and where its client jar and version json are downloaded from.
    /// </summary>
    public class MinecraftGameVersion
    {
        public int Id { get; private set; }

        public int GameVersionId { get; private set; }

        /// <summary>
        /// Gets the version name (for example "1.20.1"); it keys the local version cache.
        /// </summary>
        public string VersionString { get; private set; }

        public string JarDownloadUrl { get; private set; }

        public string JsonDownloadUrl { get; private set; }

        public DateTime DateModified { get; private set; }

        public GameVersionStatus GameVersionStatus { get; private set; }

        public GameVersionTypeStatus GameVersionTypeStatus { get; private set; }
    }
}
