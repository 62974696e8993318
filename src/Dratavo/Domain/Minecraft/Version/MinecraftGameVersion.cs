using System;

namespace Dratavo.Domain.Minecraft.Version
{
    /// <summary>
    /// A Minecraft game version and where its client jar and version json are downloaded from.
    /// </summary>
    public class MinecraftGameVersion
    {
        public int Id { get; set; }

        public int GameVersionId { get; set; }

        /// <summary>
        /// Gets the version name (for example "1.20.1"); it keys the local version cache.
        /// </summary>
        public string VersionString { get; set; }

        public string JarDownloadUrl { get; set; }

        public string JsonDownloadUrl { get; set; }

        public DateTime DateModified { get; set; }

        public GameVersionStatus GameVersionStatus { get; set; }

        public GameVersionTypeStatus GameVersionTypeStatus { get; set; }
    }
}
