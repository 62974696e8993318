/*
 * Describes one mod file, whether listed remotely or found locally: its name, size, date, release
 * and review status, dependencies, folder modules with fingerprints, game versions and hashes.
 * Nearly every property has a private setter, so outside code fills them only through
 * CreateModFile for a fully described file or CreateLocalModFile for one known only from disk.
 * ConvertToLegacyStatus folds file status, project status, release type and access restriction
 * into a single status, and IsLegacyDeleted builds on it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Dratavo.Domain.Mods.Files.Integrity;

namespace Dratavo.Domain.Mods.Files
{
    public class ModFile
    {
        public int Id { get; private set; }

        public string FileName { get; private set; }
        
        private string _fileNameOnDisk = null;
        /// <summary>
        /// Falls back to FileName while no separate on-disk name is stored, so callers can use this
        /// one property for paths; if both are null it returns null.
        /// </summary>
        public string FileNameOnDisk { get => _fileNameOnDisk ?? FileName; private set => _fileNameOnDisk = value; }

        public DateTime FileDate { get; private set; }

        public long FileLength { get; private set; }

        public ProjectFileReleaseType ReleaseType { get; private set; }

        public ProjectFileStatus FileStatus { get; private set; }

        public string DownloadUrl { get; private set; }

        public bool IsAlternate { get; private set; }

        public int AlternateFileId { get; private set; }

        public List<ModFileDependency> Dependencies { get; private set; }

        public bool IsAvailable { get; set; }

        public List<ModFileModule> Modules { get; private set; }

        public long PackageFingerprint { get; private set; }

        public List<string> GameVersion { get; private set; }

        public IEnumerable<SortableGameVersion> SortableGameVersion { get; private set; }

        /// <summary>
        /// May be null; GetFileHash handles both a null array and null entries, and returns the
        /// first match when a kind appears more than once.
        /// </summary>
        public FileHash[] Hashes { get; private set; }

        /// <summary>
        /// The hash of the given kind among Hashes, or null when the file has none of that kind.
        /// </summary>
        public FileHash GetFileHash(FileHashType type) => Hashes?.FirstOrDefault(hash => hash?.Type == type);

        public string InstallMetadata { get; private set; }

        public bool HasInstallScript { get; private set; }

        public bool IsCompatibleWithClient { get; private set; }

        public bool IsEarlyAccessContent { get; private set; }

        public ProjectRestrictProjectFileAccess RestrictProjectFileAccess { get; private set; }

        public ProjectStatus ProjectStatus { get; private set; }

        public int ProjectId { get; private set; }

        /// <summary>
        /// Checks rules in a fixed order and the first match wins: malware, then a rejected project
        /// or a rejected or deleted file, then release types hidden by the access restriction, then
        /// the approved, processing and review states, with Deleted for the rest. Example: an
        /// Archived Beta file under an AlphaAndBeta restriction returns Deleted at the fourth check
        /// and never reaches the Approved branch.
        /// </summary>
        public ProjectFileStatus ConvertToLegacyStatus()
        {
            // Checked first, so a malware flag is reported even when the project is rejected or
            // the file is otherwise hidden.
            if (FileStatus == ProjectFileStatus.MalwareDetected)
                return ProjectFileStatus.MalwareDetected;

            if (ProjectStatus == ProjectStatus.Rejected || _legacyDeletedFileStatuses.Contains(FileStatus))
                return ProjectFileStatus.Deleted;

            // An Alpha restriction hides only Alpha releases, and AlphaAndBeta hides Beta as well,
            // so a Beta file under an Alpha restriction goes on to the status checks below.
            if (RestrictProjectFileAccess == ProjectRestrictProjectFileAccess.Alpha && ReleaseType == ProjectFileReleaseType.Alpha)
                return ProjectFileStatus.Deleted;

            if (RestrictProjectFileAccess == ProjectRestrictProjectFileAccess.AlphaAndBeta && (ReleaseType == ProjectFileReleaseType.Alpha || ReleaseType == ProjectFileReleaseType.Beta))
                return ProjectFileStatus.Deleted;

            // Approved and Archived share one outcome. Example: an Archived file with
            // IsCompatibleWithClient false returns Released; the same file with the flag true
            // returns Approved.
            if (FileStatus == ProjectFileStatus.Approved || FileStatus == ProjectFileStatus.Archived)
            {
                if (IsCompatibleWithClient)
                {
                    return ProjectFileStatus.Approved;
                }

                return ProjectFileStatus.Released;
            }


            if (FileStatus == ProjectFileStatus.Processing)
                return ProjectFileStatus.Processing;

            if (FileStatus == ProjectFileStatus.ChangesRequired || FileStatus == ProjectFileStatus.UnderReview)
                return ProjectFileStatus.UnderReview;
           
            // Every remaining file status is treated as deleted, which also makes IsLegacyDeleted
            // true for it.
            return ProjectFileStatus.Deleted;
        }

        public bool IsLegacyDeleted()
        {
            return ConvertToLegacyStatus() == ProjectFileStatus.Deleted;
        }

        public bool IsProjectStatusRejected()
        {
            return ProjectStatus == ProjectStatus.Rejected;
        }

        /// <summary>
        /// File statuses that map straight to Deleted in ConvertToLegacyStatus; one list shared by
        /// all instances.
        /// </summary>
        private static List<ProjectFileStatus> _legacyDeletedFileStatuses = new List<ProjectFileStatus>() {
            ProjectFileStatus.Rejected, ProjectFileStatus.Deleted
        };

        /// <summary>
        /// Builds a fully populated file. The lists and the array are stored as given, not copied,
        /// so later changes the caller makes to them show through this instance.
        /// </summary>
        public static ModFile CreateModFile(int id,
            string fileName,
            DateTime fileDate,
            long fileLength,
            ProjectFileReleaseType releaseType,
            ProjectFileStatus fileStatus,
            string downloadUrl,
            bool isAlternate,
            int alternateFileId,
            List<ModFileDependency> dependencies,
            List<ModFileModule> modules,
            long packageFingerprint,
            List<string> gameVersion,
            IEnumerable<SortableGameVersion> sortableGameVersion,
            string installMetadata,
            bool hasInstallScript,
            bool isCompatibleWithClient,
            ProjectRestrictProjectFileAccess restrictProjectFileAccess,
            ProjectStatus projectStatus,
            int projectId,
            bool isAvailable,
            FileHash[] hashes)
        {
            
            return new ModFile
            {
                Id = id,
                FileName = fileName,
                FileDate = fileDate,
                FileLength = fileLength,
                ReleaseType = releaseType,
                FileStatus = fileStatus,
                DownloadUrl = downloadUrl,
                IsAlternate = isAlternate,
                AlternateFileId = alternateFileId,
                Dependencies = dependencies,
                Modules = modules,
                PackageFingerprint = packageFingerprint,
                GameVersion = gameVersion,
                SortableGameVersion = sortableGameVersion,
                InstallMetadata = installMetadata,
                HasInstallScript = hasInstallScript,
                IsCompatibleWithClient = isCompatibleWithClient,
                RestrictProjectFileAccess = restrictProjectFileAccess,
                ProjectStatus = projectStatus,
                ProjectId = projectId,
                IsAvailable = isAvailable,
                Hashes = hashes
            };
        }

        /// <summary>
        /// Builds a file known only from disk: Id stays 0, Dependencies, GameVersion and Hashes
        /// stay null, status fields keep their enum defaults, and FileNameOnDisk falls back to the
        /// given name.
        /// </summary>
        public static ModFile CreateLocalModFile(string fileName, long fileLength, List<ModFileModule> modFileModules, long packageFingerprint)
        {
            return new ModFile { 
                FileName = fileName,
                FileLength = fileLength,
                Modules = modFileModules,
                PackageFingerprint = packageFingerprint
            };
        }
    }
}
