using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dratavo.Logging;
using Dratavo.Radium.DesktopService.Features.Mods.Models;
using Dratavo.Radium.Games;

namespace Dratavo.Radium.DesktopService.Features.Mods
{
    /// <summary>
    /// Service to handle functions related to storage.
    /// </summary>
    public class DrivesService
    {
        private readonly ILogger _logger;

        /// <summary>
        /// DriveService constructor
        /// </summary>
        public DrivesService(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Returns a StorageDriveModel for each accessible drive on the machine
        /// </summary>
        /// <returns></returns>
        public IEnumerable<StorageDriveModel> FromDriveInfo()
        {
            List<DriveInfo> drives = GetDrivesInfo();
            List<StorageDriveModel> driveModels = new List<StorageDriveModel>();

            // Each drive is built in its own try so one drive that throws while its label or free
            // space is read is logged and skipped rather than emptying the whole list.
            foreach (DriveInfo drive in drives)
                try
                {
                    driveModels.Add(new StorageDriveModel(drive));
                } catch (Exception ex)
                {
                    // A failed drive is left out silently for callers; the warning log is the only
                    // trace of it.
                    _logger.Warn(ex, "Failed accessing drive " + drive.Name + ". Drive will not be available in the drives list.");
                }

            return driveModels;
        }

        /// <summary>
        /// Converts StorageDriveModel objects into StorageDrive objects
        /// </summary>
        /// <param name="storageDriveModels">The list of drive models</param>
        /// <returns></returns>
        public IEnumerable<StorageDrive> FromStorageDriveModels(StorageDriveModel[] storageDriveModels)
        {
            // Null in gives null out, not an empty sequence, so callers must check for null.
            if (storageDriveModels == null)
                return null;

            List<StorageDrive> storageDrives =
                storageDriveModels.Select(drive =>
                {
                    // The letter must match DriveInfo.Name exactly, with case and separator
                    // included; if nothing matches, StorageDrive gets a null DriveInfo.
                    DriveInfo driveInfoByLetter = FindDriveInfoByLetter(drive.letter);

                    return new StorageDrive(drive, driveInfoByLetter);
                }).ToList();

            return storageDrives;
        }

        /// <summary>
        /// Gets a list of the fixed drives in the system that are ready
        /// </summary>
        /// <returns></returns>
        private List<DriveInfo> GetDrivesInfo()
        {
            // Only fixed drives that are ready are kept, so drives that are not ready are
            // skipped here rather than throwing later.
            return DriveInfo.GetDrives().Where(x => x.DriveType == DriveType.Fixed && x.IsReady).ToList();
        }

        /// <summary>
        /// Gets a physical DriveInfo object by its letter, eg. C:/
        /// </summary>
        /// <param name="letter">The drive letter formatted as such: C:/</param>
        /// <returns></returns>
        private DriveInfo FindDriveInfoByLetter(string letter)
        {
            // This enumerates the drives again on every call, so mapping n models costs n full
            // drive scans.
            return GetDrivesInfo().Find(driveInfo => driveInfo.Name.Equals(letter));
        }
    }
}
