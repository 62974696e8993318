/*
 * Install task used for modpack import. It holds the manifest and offers helpers for setting
 * status text, running child tasks, copying and deleting folders with progress reporting, and
 * copying profile images into a destination folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Dratavo.Domain.Operation;
using Dratavo.Radium.InstallManagement;

namespace Dratavo.Radium.Modpacks.Import
{
    public interface IModpackImportTask : IInstallTask
    {
        Manifest Manifest { get; set; }

        void SetStatus(string statusText, string shortStatusText = null);

        Task<object> RunChildAsync(IInstallTask task);

        /// <summary>
        /// Returns the copied file paths as strings. overwrite defaults to false, and excludedFiles
        /// names the files to leave out when it is given.
        /// </summary>
        Task<IEnumerable<string>> CopyFolderAsync(
            DirectoryInfo source,
            DirectoryInfo destination,
            string statusMessageFormat = null,
            bool overwrite = false,
            bool ignoreCancellation = false,
            bool updateStatusMessage = true,
            ProgressReportType? reportsStatus = null,
            IEnumerable<string> excludedFiles = null);

        /// <summary>
        /// updateStatusMessage is a nullable bool, so null is a third state distinct from true and
        /// false; reportFileMaximumIntervals defaults to 100.
        /// </summary>
        Task DeleteFolderAsync(
            DirectoryInfo folder,
            string statusMessageFormat = null,
            bool ignoreCancellation = false,
            bool? updateStatusMessage = null,
            ProgressReportType? reportsStatus = null,
            bool ignoreExceptions = false,
            int reportFileMaximumIntervals = 100);

        void CopyImageFolderIfExists(string sourceFolder, string destFolder);

        string GetProfileImagePath(string profileImagePath, string destFolder);
    }
}
