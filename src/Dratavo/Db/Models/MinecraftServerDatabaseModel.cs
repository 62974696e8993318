/*
 * Flat record for one Minecraft server entry, with no logic or validation of its own.
 */
namespace Dratavo.Db.Models {
    public class MinecraftServerDatabaseModel {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Address { get; set; }

        /// <summary>
        /// Nullable, so null means no modpack is recorded.
        /// </summary>
        public int? ModpackProjectId { get; set; }

        public int? ModpackFileId { get; set; }

        public string ThumbnailUrl { get; set; }

        public bool Owned { get; set; }

        public string Categories { get; set; }
    }
}
