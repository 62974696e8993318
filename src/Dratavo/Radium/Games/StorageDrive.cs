using System.IO;
using Dratavo.Radium.DesktopService.Features.Mods.Models;

namespace Dratavo.Radium.Games
{
    /// <summary>
    /// A drive that game detection may search, with whether the user selected it.
    /// </summary>
    public class StorageDrive
    {
        public StorageDrive()
        {
        }

        /// <summary>
        /// Takes name and selection from the UI's model; the drive is the one whose name matched
        /// its letter, or null when none did.
        /// </summary>
        public StorageDrive(StorageDriveModel model, DriveInfo drive)
        {
            Name = model.name;
            IsSelected = model.isSelected;
            Drive = drive;
        }

        public string Name { get; set; }

        public bool IsSelected { get; set; }

        public DriveInfo Drive { get; set; }
    }
}
