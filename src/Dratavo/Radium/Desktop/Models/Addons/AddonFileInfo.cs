using System;
using System.Linq;
using Dratavo.AddOns;
using Dratavo.Logging;
using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Desktop.Utility;
using Newtonsoft.Json;

namespace Dratavo.Radium.Desktop.Models.Addons
{
    /// <summary>
    /// Contains data describing a file on LandeZo.
    /// </summary>
    public class AddonFileInfo : IDesktopAdapterModel
    {
        /// <summary>
        /// Gets the unique and incrementing numerical identifier of the file on LandeZo.
        /// </summary>
        [JsonProperty]
        public int ID { get; set; }
        /// <summary>
        /// Gets the approved name for this file.
        /// </summary>
        [JsonProperty]
        public string FileName { get; set; }
        /// <summary>
        /// Gets the exact name of this file on LandeZo.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string FileNameOnDisk { get; set; }
        /// <summary>
        /// Gets the release date for this file.
        /// </summary>
        [JsonProperty]
        public double FileDate { get; set; }
        /// <summary>
        /// Gets the release type of this file.
        /// </summary>
        [JsonProperty]
        public FileType ReleaseType { get; set; }
        /// <summary>
        /// Gets a list of game versions associated with this file.
        /// </summary>
        [JsonProperty]
        public string[] GameVersions { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AddonFileInfo"/> class.
        /// </summary>
        /// <param name="file">
        /// The addon file to construct this object from.
        /// </param>
        public AddonFileInfo(AddOnFile file)
        {
            this.ID = file.Id;
            this.FileName = file.FileName;
            this.FileNameOnDisk = file.FileNameOnDisk;
            // The date is stored as Unix milliseconds in a double so it serialises as a plain
            // number for the interface.
            this.FileDate = Dratavo.Logging.DateTimeEx.ToUnixMs(file.FileDate);
            this.ReleaseType = file.ReleaseType;
            this.GameVersions = ParseGameVersions(file);

        }

        private static string[] ParseGameVersions(AddOnFile a)
        {
            // A file with no game versions yields a null array, not an empty one, so readers of
            // GameVersions must handle null.
            if (a.GameVersion == null)
            {
                return null;
            }

            // A single version needs no sorting, which also skips the parse and any chance of it
            // failing.
            if (a.GameVersion.Count == 1)
            {
                return a.GameVersion.ToArray();
            }

            try
            {
                // Versions are ordered newest first by their parsed value. For example, "1.10"
                // comes before "1.9" when ParseGameVersion compares them as versions rather than
                // as text.
                return a.GameVersion
                    .OrderByDescending(x => x.ParseGameVersion())
                        .ToArray();
            }
            catch (Exception ex)
            {
                // If any version cannot be parsed, the whole list falls back to its original order
                // instead of failing the constructor.
                Logger.Error("Could not sort game versions.", ex);
                return a.GameVersion.ToArray();
            }
        }
    }
}
