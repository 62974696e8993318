/*
 * Models one project file with its release type, status, dependencies, modules, fingerprints and
 * hashes. CreateModFile fills nearly every property, while CreateLocalModFile fills only the name,
 * on-disk name, length, modules and package fingerprint. ConvertToLegacyStatus folds file status,
 * project status, access restriction and release type into a smaller set of statuses, and
 * IsLegacyDeleted builds on that result. Apart from IsAvailable, every property has a private
 * setter, so the factories decide the values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dratavo.Domain.Projects.Files.Integrity;

namespace Dratavo.Domain.Projects.Files
{
   public class ProjectFile
   {
      #region Properties

      public int Id { get; private set; }
      public string FileName { get; private set; }
      public DateTime FileDate { get; private set; }
      public long FileLength { get; private set; }
      public ProjectFileReleaseType ReleaseType { get; private set; }
      public ProjectFileStatus FileStatus { get; private set; }
      public string DownloadUrl { get; private set; }
      public bool IsAlternate { get; private set; }
      public int AlternateFileId { get; private set; }
      public int ServerPackFileId { get; private set; }
      public List<ModFileDependency> Dependencies { get; private set; }
      /// <summary>
      /// The only property with a public setter, so availability can be changed after the file is
      /// created.
      /// </summary>
      public bool IsAvailable { get; set; }
      public List<ModFileModule> Modules { get; private set; }
      public long PackageFingerprint { get; private set; }
      public List<string> GameVersion { get; private set; }
      public IEnumerable<SortableGameVersion> SortableGameVersion { get; private set; }
      public string InstallMetadata { get; private set; }
      public bool IsCompatibleWithClient { get; private set; }

      public bool IsEarlyAccessContent { get; private set; }
      public ProjectRestrictProjectFileAccess RestrictProjectFileAccess { get; private set; }
      public ProjectStatus ProjectStatus { get; private set; }
      public int ProjectId { get; private set; }

      #endregion

      #region Constructors

      /// <summary>
      /// File statuses that map to Deleted no matter what the restriction or release type is. The
      /// list is static and shared by all instances.
      /// </summary>
      private static List<ProjectFileStatus> _legacyDeletedFileStatuses = new List<ProjectFileStatus>
      {
         ProjectFileStatus.Rejected,
         ProjectFileStatus.Deleted
      };

      /// <summary>
      /// Falls back to FileName when no on-disk name was given, so callers always get a usable name
      /// as long as FileName is set.
      /// </summary>
      public string FileNameOnDisk
      {
         get => _fileNameOnDisk ?? FileName;
         private set => _fileNameOnDisk = value;
      }

      /// <summary>
      /// Checks run in a fixed order and the first match wins. MalwareDetected therefore survives
      /// even on a rejected project, and a rejected project or a Rejected/Deleted file status
      /// overrides every later rule. Example: an Approved Beta file on a project restricted to
      /// AlphaAndBeta passes the first three checks, hits the AlphaAndBeta branch and yields
      /// Deleted rather than Approved.
      /// </summary>
      public ProjectFileStatus ConvertToLegacyStatus()
      {
         // Since there will be files in our system with a Legacy deleted from before this logic
         // Then we still need to take that into account and only allow ones we only show to Authors
         if (FileStatus == ProjectFileStatus.MalwareDetected)
         {
            return ProjectFileStatus.MalwareDetected;
         }
         else if (ProjectStatus == ProjectStatus.Rejected ||
            _legacyDeletedFileStatuses.Contains(FileStatus))
         {
            return ProjectFileStatus.Deleted;
         }
         else if (RestrictProjectFileAccess == ProjectRestrictProjectFileAccess.Alpha &&
            ReleaseType == ProjectFileReleaseType.Alpha)
         {
            // An Alpha restriction hides only Alpha releases. Files with other release types fall
            // through to the status checks below.
            return ProjectFileStatus.Deleted;
         }
         else if (RestrictProjectFileAccess == ProjectRestrictProjectFileAccess.AlphaAndBeta &&
            (ReleaseType == ProjectFileReleaseType.Alpha || ReleaseType == ProjectFileReleaseType.Beta))
         {
            return ProjectFileStatus.Deleted;
         }
         else if (FileStatus == ProjectFileStatus.Approved ||
            FileStatus == ProjectFileStatus.Archived)
         {
            // Approved and Archived collapse into one result chosen by client compatibility: a
            // compatible file gives Approved, and any other file gives Released.
            return IsCompatibleWithClient ? ProjectFileStatus.Approved : ProjectFileStatus.Released;
         }
         else if (FileStatus == ProjectFileStatus.Processing)
         {
            return ProjectFileStatus.Processing;
         }
         else if (FileStatus == ProjectFileStatus.ChangesRequired ||
            FileStatus == ProjectFileStatus.UnderReview)
         {
            // ChangesRequired is reported as UnderReview.
            return ProjectFileStatus.UnderReview;
         }

         // Any file status not matched above is reported as Deleted.
         return ProjectFileStatus.Deleted;
      }

      /// <summary>
      /// True for every path through ConvertToLegacyStatus that ends in Deleted, including the
      /// final fallback.
      /// </summary>
      public bool IsLegacyDeleted()
      {
         return ConvertToLegacyStatus() == ProjectFileStatus.Deleted;
      }

      public bool IsProjectStatusRejected()
      {
         return ProjectStatus == ProjectStatus.Rejected;
      }

      public FileHash[] Hashes { get; private set; }

      /// <summary>
      /// Assigns each passed value to its property but sets no on-disk name, so FileNameOnDisk
      /// reads as FileName for these files. Lists and the hash array are stored as the references
      /// passed in.
      /// </summary>
      public static ProjectFile CreateModFile(int id, string fileName, DateTime fileDate, long fileLength, ProjectFileReleaseType releaseType, ProjectFileStatus fileStatus, string downloadUrl, bool isAlternate, int alternateFileId, int serverPackFileId, List<ModFileDependency> dependencies, List<ModFileModule> modules, long packageFingerprint, List<string> gameVersion, IEnumerable<SortableGameVersion> sortableGameVersion, string installMetadata, bool isCompatibleWithClient, ProjectRestrictProjectFileAccess restrictProjectFileAccess, ProjectStatus projectStatus, int projectId, bool isAvailable, FileHash[] hashes)
      {
         return new ProjectFile()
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
            ServerPackFileId = serverPackFileId,
            Dependencies = dependencies,
            Modules = modules,
            PackageFingerprint = packageFingerprint,
            GameVersion = gameVersion,
            SortableGameVersion = sortableGameVersion,
            InstallMetadata = installMetadata,
            IsCompatibleWithClient = isCompatibleWithClient,
            RestrictProjectFileAccess = restrictProjectFileAccess,
            ProjectStatus = projectStatus,
            ProjectId = projectId,
            IsAvailable = isAvailable,
            Hashes = hashes
         };
      }

      /// <summary>
      /// Only the name, on-disk name, length, modules and package fingerprint are set. Id stays 0,
      /// which makes ProjectInstance.HasUpdate report no update, and Dependencies, GameVersion and
      /// Hashes stay null.
      /// </summary>
      public static ProjectFile CreateLocalModFile(string fileName, long fileLength, List<ModFileModule> modFileModules, long packageFingerprint, string fileNameOnDisk = null)
      {
         return new ProjectFile{
                 FileName = fileName,
                 FileNameOnDisk = fileNameOnDisk,
                 FileLength = fileLength,
                 Modules = modFileModules,
                 PackageFingerprint = packageFingerprint
              };
      }

      #endregion

      #region Private fields

      /// <summary>
      /// Null unless CreateLocalModFile received an on-disk name. The FileNameOnDisk getter treats
      /// null as "use FileName".
      /// </summary>
      private string _fileNameOnDisk;

      #endregion

   }
}
