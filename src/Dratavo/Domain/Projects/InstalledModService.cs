/*
 * Inspects and removes installed mod files on disk. ExtractModTags asks a per-game analyzer for
 * the tags of every module file that exists. IsProjectInstallValid decides by package type whether
 * an install still looks present, and marks each folder module's InvalidFingerprint as it goes.
 * DeleteProjectFiles removes the thumbnail and the listed paths, then either the module paths or
 * the single file. Disk checks go through IPathExService and IFileSystemService in some places and
 * straight to System.IO in others, and logging uses both the injected _logger and the static
 * Logger.
 */
namespace Dratavo.Domain.Projects
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.IO;

    using Dratavo.Domain.Games;
    using Dratavo.Domain.IO;
    using Dratavo.Domain.Projects.Files;

    using Logging;

    public class InstalledModService : IInstalledModService
    {
        private readonly ILogger _logger;
        private readonly IGameModFileAnalyzerFactory _gameModFileAnalyzerFactory;
        private readonly IPathExService _pathExService;
        private readonly IFileSystemService _fileSystemService;

        public InstalledModService(ILogger logger,
                                   IGameModFileAnalyzerFactory gameModFileAnalyzerFactory,
                                   IPathExService pathExService,
                                   IFileSystemService fileSystemService)
        {
            _logger = logger;
            _gameModFileAnalyzerFactory = gameModFileAnalyzerFactory;
            _pathExService = pathExService;
            _fileSystemService = fileSystemService;
        }

        public IEnumerable<ModTags> ExtractModTags(IModInstance modInstance)
        {
            // Casting the instance's numeric GameID to GameId picks the analyzer; a null analyzer,
            // or one without tag support, yields an empty sequence rather than null.
            var gameAnalyzer = _gameModFileAnalyzerFactory.Create((GameId)modInstance.GameID);
            if (gameAnalyzer == null || !gameAnalyzer.SupportsTags)
            {
                return Enumerable.Empty<ModTags>();
            }

            // The HashSet drops tags reported by more than one module, and it is returned as is,
            // so the order of tags is not defined.
            var modTags = new HashSet<ModTags>();
            foreach (var module in modInstance.InstalledFile.Modules)
            {
                // Each module's Foldername is joined to the mod folder; modules whose path is not
                // an existing file, directories included, are skipped without logging.
                var filePath = Path.Combine(modInstance.ModFolderDir.FullName, module.Foldername);
                if (!File.Exists(filePath))
                    continue;

                // A failure on one module is logged and the loop goes on, so one bad file does not
                // lose the tags of the others.
                try
                {
                    var fileMetadata = gameAnalyzer.Analyze(filePath, module.Foldername);
                    if (fileMetadata.Tags != null)
                    {
                        modTags.UnionWith(fileMetadata.Tags);
                    }
                }
                catch (Exception e)
                {
                    _logger.Error(e, $"AnalyzeInstallFile Fail to analyze {module.Foldername}");
                }
            }

            return modTags;
        }

        /// <summary>
        /// Returns true for the shared Project.Empty placeholder and false for a null project;
        /// otherwise it applies one rule per package type. Any exception is logged and reported as
        /// false.
        /// </summary>
        public bool IsProjectInstallValid(ProjectInstance instance)
        {
            try
            {
                // Reference comparison: only the static Empty instance matches, while a project
                // built by CreateEmpty is another object and goes on to the package-type checks.
                if (instance.Project == Project.Empty)
                {
                    return true;
                }

                if (instance.Project == null)
                {
                    Logger.Error("Unable to validate project - Project is nothing!", new { Id = instance.ModID });
                    return false;
                }

                if (instance.Project.PackageType == GameSectionPackageMapPackageType.Folder)
                {
                    if (instance.InstalledFile.Modules == null || instance.InstalledFile.Modules.Count == 0)
                    {
                        Logger.Error("Found project with no module data!", new { Id = instance.ModID });

                        return false;
                    }

                    if (instance.ModsFolderPath == null)
                    {
                        Logger.Error("Found project with no directory!", new { Id = instance.ModID });

                        return false;
                    }

                    var rootAddonPath = instance.ModsFolderPath;
                    // Every module gets InvalidFingerprint from its own path check, so this
                    // validation also changes the instance's module list.
                    instance.InstalledFile.Modules.ForEach((module) =>
                    {
                        module.InvalidFingerprint = !_pathExService.PathExistsOnDisk(module, rootAddonPath);
                    });
                    // One module present on disk is enough; with two of three modules missing the
                    // result is still true. Each path is checked again here.
                    if (instance.InstalledFile.Modules.Any(module => _pathExService.PathExistsOnDisk(module, rootAddonPath)))
                    {
                        return true;
                    }

                    return false;
                }
                else if (instance.Project.PackageType == GameSectionPackageMapPackageType.ModPack)
                {
                    // A modpack needs only a folder path; what the folder holds is not checked.
                    if (instance.ModsFolderPath == null)
                    {
                        Logger.Error("Found project with no directory!", new { Id = instance.ModID });

                        return false;
                    }

                    return true;
                }
                else if (instance.Project.PackageType == GameSectionPackageMapPackageType.Mod)
                {
                    // For Mod packages only the single file named FileNameOnDisk under the mods
                    // folder is checked.
                    var path = Path.Combine(instance.ModsFolderPath, instance.FileNameOnDisk);
                    return File.Exists(path);
                }
                else if (instance.Project.PackageType == GameSectionPackageMapPackageType.SingleFile ||
                         instance.Project.PackageType == GameSectionPackageMapPackageType.Mod)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Unable to verify project is a valid install!");
                return false;
            }

            // Package types not matched above count as valid.
            return true;
        }

        /// <summary>
        /// Order: thumbnail file, then the listed FilePaths, then the installed content by package
        /// type, with read-only attributes cleared before each delete. Any exception is logged and
        /// rethrown.
        /// </summary>
        public void DeleteProjectFiles(Domain.Modpacks.ModpackInstance modpackInstance, ProjectInstance projectInstance)
        {
            try
            {
                if (!string.IsNullOrEmpty(projectInstance.ThumbnailUrl) && File.Exists(projectInstance.ThumbnailUrl))
                {
                    Logger.Debug($"Deleting project {projectInstance.ModID} thumbnail image from {projectInstance.ThumbnailUrl}");
                    _pathExService.RemoveReadOnlyAttributeFromPath(projectInstance.ThumbnailUrl);
                    File.Delete(projectInstance.ThumbnailUrl);
                }

                if (projectInstance.FilePaths?.Length > 0)
                {
                    // Directories are sorted longest path first, so nested folders go before their
                    // parents; both lists are built before anything is deleted.
                    var directories = projectInstance.FilePaths.Where(Directory.Exists).OrderByDescending(f => f.Length).ToList();
                    var files = projectInstance.FilePaths.Where(File.Exists).ToList();
                    foreach (var directory in directories)
                    {
                        _pathExService.RemoveReadOnlyAttributeFromPath(directory);
                        // Checked again because a directory deleted earlier with its contents may
                        // already have removed this one.
                        if (Directory.Exists(directory))
                        {
                            Directory.Delete(directory, true);
                        }
                    }

                    foreach (var file in files)
                    {
                        _pathExService.RemoveReadOnlyAttributeFromPath(file);
                        // A listed file may already be gone with a directory deleted above, hence
                        // the second check.
                        if (File.Exists(file))
                        {
                            File.Delete(file);
                        }
                    }
                }

                if (projectInstance.InstalledFile == null)
                    return;

                // Switches on the instance's PackageType: Folder and ModPack delete each module,
                // and any other type deletes one file named FileNameOnDisk in the modpack's mods
                // directory.
                switch (projectInstance.PackageType)
                {
                    case GameSectionPackageMapPackageType.Folder:
                    case GameSectionPackageMapPackageType.ModPack:
                        DeleteProjectModules(modpackInstance, projectInstance);
                        break;
                    default:
                        {
                            var path = Path.Combine(modpackInstance.ModsDirectory.FullName, projectInstance.FileNameOnDisk);
                            _pathExService.RemoveReadOnlyAttributeFromPath(path);
                            _fileSystemService.DeleteFileIfExists(path);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Returns quietly when there are no modules or the mods directory is missing, and throws
        /// UnauthorizedAccessException before deleting anything if the folder is not writable.
        /// </summary>
        private void DeleteProjectModules(Domain.Modpacks.ModpackInstance modpackInstance, ProjectInstance instance)
        {
            var rootAddonPath = modpackInstance.ModsDirectory.FullName;
            if (instance.InstalledFile == null ||
                instance.InstalledFile.Modules == null)
                return;

            if (!Directory.Exists(rootAddonPath))
                return;

            if (!_pathExService.HasWriteAccessToFolder(rootAddonPath))
            {
                throw new UnauthorizedAccessException("Unable to access " + rootAddonPath);
            }

            foreach (var module in instance.InstalledFile.Modules)
            {
                _pathExService.Delete(module, rootAddonPath, true);
            }
        }
    }
}
