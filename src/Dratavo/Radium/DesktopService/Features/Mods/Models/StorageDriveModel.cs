using System.IO;
using Newtonsoft.Json;

namespace Dratavo.Radium.DesktopService.Features.Mods.Models
{
    /// <summary>
    /// Model for creating StorageDrive instances, mostly used for JSON parsing.
    /// </summary>
    public class StorageDriveModel
    {
        /// <summary>
        /// Constructor for building StorageDriveModel from DriveInfo.
        /// </summary>
        /// <param name="driveInfo">Drive information.</param>
        public StorageDriveModel(DriveInfo driveInfo)
        {
            // This is always false when built from a DriveInfo; only deserialized instances can
            // carry true.
            isSelected = false;

            // A null DriveInfo gives a model with null name and letter and zero free space.
            if (driveInfo != null)
            {
                name = driveInfo.VolumeLabel;
                letter = driveInfo.Name;
                // AvailableFreeSpace can throw for a drive that is not ready; DrivesService
                // catches that per drive.
                availableFreeSpace = driveInfo.AvailableFreeSpace;
            }
        }

        /// <summary>
        /// Drive name.
        /// </summary>
        [JsonProperty("name")]
        public string name { get; private set; }

        /// <summary>
        /// Drive letter.
        /// </summary>
        [JsonProperty("letter")]
        public string letter { get; private set; }

        /// <summary>
        /// Check if a drive has been selected by the user.
        /// </summary>
        [JsonProperty("isSelected")]
        public bool isSelected { get; private set; }

        /// <summary>
        /// Free space available in a drive.
        /// </summary>
        [JsonProperty("availableFreeSpace")]
        public long availableFreeSpace { get; private set; }
    }
}
