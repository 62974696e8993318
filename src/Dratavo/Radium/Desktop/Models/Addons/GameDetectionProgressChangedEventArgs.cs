/*
 * Carries one snapshot of a game-detection scan as an event payload: the current drive, folder and
 * subfolder, the drive's number out of a count, and a progress value. The setters are public, so
 * the values can change after construction.
 */
using Dratavo.Radium.Desktop.Framework;
using System;

namespace Dratavo.Radium.Desktop.Models.Addons
{
    public class GameDetectionProgressChangedEventArgs : EventArgs, IDesktopAdapterModel
    {
        public string CurrentDrive { get; set; }
        public string CurrentFolder { get; set; }
        public string CurrentSubfolder { get; set; }

        public int CurrentDriveNumber { get; set; }
        public int CurrentDriveCount { get; set; }

        public int CurrentProgress { get; set; }

        /// <summary>
        /// The parameters come in a different order from the properties: drive, drive number, drive
        /// count and progress, then folder and subfolder. Positional calls must follow this order.
        /// </summary>
        public GameDetectionProgressChangedEventArgs (
            string currentDrive,
            int currentDriveNumber,
            int currentDriveCount,
            int currentProgress,
            string currentFolder,
            string currentSubfolder)
        {
            this.CurrentDrive = currentDrive;
            this.CurrentFolder = currentFolder;
            this.CurrentDriveNumber = currentDriveNumber;
            this.CurrentDriveCount = currentDriveCount;
            this.CurrentProgress = currentProgress;
            this.CurrentSubfolder = currentSubfolder;
        }
    }
}
