/*
 * Works on projects already installed on disk: it reads tags from module files through a
 * game-specific analyzer, checks that a project's expected files or folders still exist, and
 * removes a project's thumbnail and files from a modpack's mods directory. File access goes partly
 * through the injected path and file system services and partly through System.IO directly. Each
 * operation treats errors differently: tag extraction logs and skips the failing module,
 * validation logs and returns false, and DeleteProjectFiles logs and rethrows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dratavo.Domain.Games;
using Dratavo.Domain.Modpacks;
using Dratavo.Domain.Mods.Files;
using Dratavo.Domain.Mods.Files.Models;
using Dratavo.Domain.Platform;
using Dratavo.Logging;

namespace Dratavo.Domain.Mods
{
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

        /// <summary>
        /// Runs the game's analyzer on each installed module and merges the tags it finds. Returns
        /// an empty sequence when the game has no analyzer.
        /// </summary>
        public IEnumerable<ModTags> ExtractModTags(IModInstance modInstance)
        {
            var analyzer = _gameModFileAnalyzerFactory.Create((GameId)modInstance.GameID);
            if (analyzer == null)
                return Enumerable.Empty<ModTags>();

            // The HashSet relies on ModTags' default reference equality, so it drops only an
            // instance seen twice, not tag groups that merely look equal.
            var modTags = new HashSet<ModTags>();

            foreach (var module in modInstance.InstalledFile.Modules)
            {
                var path = Path.Combine(modInstance.FullPath.FullName, module.Foldername);
                // A module whose path is not an existing file is skipped without logging.
                if (!File.Exists(path))
                    continue;
                // Errors from one module are logged and swallowed, so the remaining modules are
                // still analyzed.
                try
                {
                    var modMetadata = analyzer.Analyze(path, module.Foldername);
                    // Metadata may carry null Tags, because ModMetadata defaults them to null.
                    if (modMetadata.Tags != null)
                        modTags.UnionWith(modMetadata.Tags);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, $"AnalyzeInstallFile Fail to analyze {module.Foldername}");
                }
            }

            return modTags;
        }

        /// <summary>
        /// Checks, by package type, that an installed project still matches the disk, and returns
        /// false instead of throwing on any error. Folder projects need module data, a directory
        /// and at least one module present. Modpacks need a directory. Mod-type projects need
        /// FileNameOnDisk to exist under FullPath. All other types pass unchecked.
        /// </summary>
        public bool IsProjectInstallValid(ProjectInstance instance)
        {
            try
            {
                // This is a reference comparison, so only the shared Mod.Empty instance passes as
                // a placeholder; an object built by Mod.CreateEmpty does not match here.
                if (instance.Project == Mod.Empty)
                    return true;


                if (instance.Project == null)
                {
                    Logger.Error("Unable to validate project - Project is nothing!", new { ProjectId = instance.ModID });
                    return false;
                }

                if (instance.Project.PackageType == GameSectionPackageMapPackageType.Folder)
                {
                    if (instance.InstalledFile.Modules == null || instance.InstalledFile.Modules.Count == 0)
                    {
                        Logger.Error("Found project with no module data!", new { ProjectId = instance.ModID });
                        return false;
                    }

                    if (instance.FullPath == null)
                    {
                        Logger.Error("Found project with no directory!", new { ProjectId = instance.ModID });
                        return false;
                    }

                    string rootAddonPath = instance.FullPath.FullName;
                    // Side effect: each module's InvalidFingerprint is set when its path is
                    // missing, so callers can see which modules are absent. Example: with three
                    // modules and one missing, one is flagged and the method still returns true;
                    // with all three missing it returns false.
                    instance.InstalledFile.Modules.ForEach(module => module.InvalidFingerprint = !_pathExService.PathExistsOnDisk(module, rootAddonPath));
                    if (instance.InstalledFile.Modules.Any(module => _pathExService.PathExistsOnDisk(module, rootAddonPath)))
                    {
                        return true;
                    }
                    return false;
                }
                else if (instance.Project.PackageType == GameSectionPackageMapPackageType.ModPack)
                {
                    // A modpack that has a directory falls through to the final return true; its
                    // contents are not checked.
                    if (instance.FullPath == null)
                    {
                        Logger.Error("Found project with no directory!", new { ProjectId = instance.ModID });
                        return false;
                    }
                }
                else if (instance.Project.PackageType == GameSectionPackageMapPackageType.Mod)
                {
                    // FullPath is not null-checked in this branch; a null value throws, and the
                    // catch below turns that into false.
                    string absolutePath = Path.Combine(instance.FullPath.FullName, instance.FileNameOnDisk);
                    return File.Exists(absolutePath);
                }
                else if (instance.Project.PackageType == GameSectionPackageMapPackageType.SingleFile ||
                         instance.Project.PackageType == GameSectionPackageMapPackageType.Mod)
                {
                    return true;
                }


                // Any other package type reaches here.
                return true;
            }
            catch (Exception ex)
            {
                // Any failure during validation, including a null reference, is logged and
                // reported as an invalid install.
                Logger.Error(ex, "Unable to verify project is a valid install!");
                return false;
            }
        }

        /// <summary>
        /// Removes a project's thumbnail, then its installed files. The thumbnail goes first, so it
        /// is removed even for a project without InstalledFile. Folder and modpack projects then go
        /// through their install-script targets or their modules, and every other type deletes the
        /// single FileNameOnDisk from the modpack's mods directory.
        /// </summary>
        public void DeleteProjectFiles(ModpackInstance modpackInstance, ProjectInstance projectInstance)
        {
            try
            {
                if (!string.IsNullOrEmpty(projectInstance.ThumbnailUrl) && File.Exists(projectInstance.ThumbnailUrl))
                {
                    Logger.Debug($"Deleting project {projectInstance.ModID} thumbnail image from {projectInstance.ThumbnailUrl}");
                    // Read-only is cleared first because File.Delete fails on read-only files.
                    _pathExService.RemoveReadOnlyAttributeFromPath(projectInstance.ThumbnailUrl);
                    File.Delete(projectInstance.ThumbnailUrl);
                }

                // Without installed file data there is nothing more to locate, so only the
                // thumbnail is removed.
                if (projectInstance.InstalledFile == null)
                {
                    return;
                }

                switch (projectInstance.PackageType)
                {
                    case GameSectionPackageMapPackageType.Folder:
                    case GameSectionPackageMapPackageType.ModPack:
                        // Script-installed projects are removed by their recorded InstalledTargets
                        // rather than by their module folders.
                        if (projectInstance.InstalledFile.HasInstallScript)
                        {
                            DeleteProjectInstallScriptFiles(projectInstance);
                        }
                        else
                        {
                            DeleteProjectModules(modpackInstance, projectInstance);
                        }
                        break;
                    default:
                        {
                            // The path is built from the modpack's mods directory, not from the
                            // project's FullPath.
                            var filePath = Path.Combine(modpackInstance.ModsDirectory.FullName, projectInstance.FileNameOnDisk);
                            _pathExService.RemoveReadOnlyAttributeFromPath(filePath);
                            _fileSystemService.DeleteFileIfExists(filePath);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and rethrown, so callers still see the failure; files already
                // deleted stay deleted.
                Logger.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Deletes each module under the modpack's mods directory. Missing module data or a missing
        /// directory counts as nothing to delete, while missing write access throws before any
        /// module is touched.
        /// </summary>
        private void DeleteProjectModules(ModpackInstance modpackInstance, ProjectInstance instance)
        {
            var instanceModsDirectory = modpackInstance.ModsDirectory.FullName;

            if (instance.InstalledFile == null || instance.InstalledFile.Modules == null)
            {
                return;
            }

            if (!Directory.Exists(instanceModsDirectory))
            {
                return;
            }

            if (!_pathExService.HasWriteAccessToFolder(instanceModsDirectory))
            {
                throw new UnauthorizedAccessException("Unable to access " + instanceModsDirectory);
            }

            foreach (var module in instance.InstalledFile.Modules)
            {
                _pathExService.Delete(module, instanceModsDirectory, true);
            }
        }

        /// <summary>
        /// Deletes the paths an install script recorded, in two passes: files first, then the
        /// listed directories. Directory.Delete without the recursive flag removes only empty
        /// folders, so deleting the files first lets folders that this pass emptied be removed; a
        /// folder that still holds content fails and is logged. Each failure is logged as a warning
        /// and never stops the loop.
        /// </summary>
        private void DeleteProjectInstallScriptFiles(ProjectInstance instance)
        {
            var foldersToDelete = new List<string>();

            foreach (var installedTarget in instance.InstalledTargets)
            {
                try
                {
                    if (Directory.Exists(installedTarget))
                        foldersToDelete.Add(installedTarget);
                    else
                        _fileSystemService.DeleteFileIfExists(installedTarget);
                }
                catch (Exception ex)
                {
                    Logger.Warn(ex, "Error deleting file: " + installedTarget);
                }
            }

            // Folders are removed in the order they were listed, so a parent listed before its
            // child is still non-empty at that point and its delete fails.
            foreach (var folder in foldersToDelete)
            {
                try
                {
                    Directory.Delete(folder);
                }
                catch
                {
                    Logger.Warn("Cannot delete folder " + folder);
                }
            }

            // Targets are cleared even when some deletes failed, so any leftovers are no longer
            // tracked by this instance.
            instance.InstalledTargets.Clear();
        }
    }
}
