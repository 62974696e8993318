/*
 * Collects the counters of one modpack install or update run and turns them into a string-keyed
 * dictionary for analytics. The constructor fixes the identifying values: pack id, loader type,
 * game version, current and new file ids, and the update flag. Only ToDictionary can read those
 * values. The four public counters start at zero, and a caller can set them at any point before
 * ToDictionary reads them.
 */
using Dratavo.Domain.Analytics;
using Dratavo.Domain.Minecraft.ModLoader;
using System.Collections.Generic;

namespace Dratavo.Games.Minecraft.Analytics {
    /// <summary>
    /// Summary event analytics for modpack updates
    /// </summary>
    public class ModpackUpdateSummaryEvent : AnalyticsEvent {
        /// <summary>
        /// Total number of mods
        /// </summary>
        public int TotalNumOfMods { get; set; }

        /// <summary>
        /// Number of updated mods
        /// </summary>
        public int UpdatedMods { get; set; }

        /// <summary>
        /// Total amount downloaded (in Kilobytes)
        /// </summary>
        public long DownloadedKb { get; set; }

        /// <summary>
        /// Total amount saved by the copy feature (in Kilobytes)
        /// </summary>
        public long SavedKb { get; set; }


        /// <summary>
        /// These identifying values are private and are set only in the constructor, so they leave
        /// the object only as dictionary entries.
        /// </summary>
        private int? ModpackId { get; }
        private ModLoaderType? ModloaderType { get; }
        private string GameVersion { get; }
        private int? CurrentFileId;
        private int? NewFileId;
        private bool IsUpdate;

        public ModpackUpdateSummaryEvent(int? id, ModLoaderType? modLoaderType, string gameVersion, int? currentFileId, int? newFileId, bool isUpdate) {
            ModpackId = id;

            // These assignments match the type defaults, so each counter reads 0 until a caller
            // sets it.
            TotalNumOfMods = 0;
            UpdatedMods = 0;
            DownloadedKb = 0;
            SavedKb = 0;

            ModloaderType = modLoaderType;
            GameVersion = gameVersion;

            CurrentFileId = currentFileId;
            NewFileId = newFileId;
            IsUpdate = isUpdate;
        }

        /// <summary>
        /// Builds a new dictionary on each call with ten fixed camelCase keys. The nullable ids and
        /// the loader type are boxed as they are, so an absent value shows up as a null entry
        /// rather than as a missing key.
        /// </summary>
        public override Dictionary<string, object> ToDictionary() {
            return new Dictionary<string, object>() {
                { "modpackId", ModpackId },
                { "totalNumOfMods", TotalNumOfMods },
                { "updatedMods", UpdatedMods },
                { "downloadedKb", DownloadedKb },
                { "savedKb", SavedKb },
                { "modloaderType", ModloaderType },
                { "gameVersion", GameVersion },
                { "currentFileId", CurrentFileId },
                { "newFileId", NewFileId },
                { "isUpdate", IsUpdate }
            };
        }
    }
}
