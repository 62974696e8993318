/*
 * Disk operations on a mod module, whose Foldername is resolved against a root path the caller
 * passes in: existence checks, working-copy detection, saved-variable removal through
 * GameExtension, and deletion. Delete handles three cases: a module that is a single file, a
 * folder removed in one call, or a folder emptied recursively while folders whose names start with
 * a dot are kept.
 */
using Dratavo.Common;
using Dratavo.Common.Extensions;
using Dratavo.Common.IO;
using Dratavo.Domain.Games;
using Dratavo.Domain.Projects.Files;
using System;
using System.IO;

namespace Dratavo.Extensions
{
    public static class AddonModuleExtensions
    {
        public static bool IsWorkingCopy(this ModFileModule module, string rootPath)
        {
            try
            {
                // Any exception, such as a null Foldername or rootPath rejected by Path.Combine,
                // is logged and reported as false.
                return new DirectoryInfo(Path.Combine(rootPath, module.Foldername)).ContainsWorkingCopyMarker();
            }
            catch (Exception e)
            {
                Dratavo.Logging.Logger.Error(e, "AddonModuleExtensions - IsWorkingCopy Exception");
                return false;
            }
        }

        public static void Delete(this ModFileModule module, string rootModsFolderPath, bool quickDelete, bool ignoreContents)
        {
            var absolutePath = Path.Combine(rootModsFolderPath, module.Foldername);
            var directoryInfo = PathExtensions.CreateDirectoryInfo(absolutePath);
            var fileInfo = PathEx.CreateFileInfo(absolutePath);
            // A file takes priority over a directory with the same resolved path. The read-only
            // attribute is cleared first so that Delete does not fail on it.
            if (fileInfo.Exists)
            {
                PathEx.RemoveReadOnlyAttributeFromPath(fileInfo.FullName);
                fileInfo.Delete();

                // Only cleanup the root Mods folder if the file is in the folder
                if (PathExtensions.IsSubPathOf(fileInfo.Directory.FullName, rootModsFolderPath) &&
                    fileInfo.Directory.IsEmpty())
                {
                    fileInfo.Directory.Delete();
                }
                return;
            }
            if (!directoryInfo.Exists)
            {
                return;
            }
            if (quickDelete)
            {
                PathEx.RemoveReadOnlyAttributeFromPath(directoryInfo.FullName);
                // A recursive delete removes everything, dot folders included.
                directoryInfo.Delete(true);
                return;
            }

            DeleteAllFiles(directoryInfo);
        }

        private static void DeleteAllFiles(DirectoryInfo rootGameDirectory)
        {
            foreach (var childDirectory in rootGameDirectory.EnumerateDirectories())
            {
                // Dot-named folders are never entered, so their contents survive.
                if (!childDirectory.Name.StartsWith("."))
                {
                    DeleteAllFiles(childDirectory);
                }
            }
            foreach (var file in rootGameDirectory.EnumerateFiles())
            {
                PathEx.RemoveReadOnlyAttributeFromPath(file.FullName);
                file.Delete();
            }

            // Deleting a folder that still holds a kept dot folder fails because the folder is not
            // empty. The swallowed exception leaves that folder and each of its ancestors in
            // place, while errors from the file deletions above still propagate to the caller.
            try
            {
                // Don't delete dot files, like .git and .svn
                rootGameDirectory.Delete();
            }
            catch
            {
            }
        }

        public static void DeleteSavedVariables(this ModFileModule module, Game game, string rootGamePath)
        {
            game.DeleteSavedVariables(rootGamePath, module.Foldername);
        }
        public static bool PathExistsOnDisk(this ModFileModule module, string rootAddonPath)
        {
            var filePath = Path.Combine(rootAddonPath, module.Foldername);
            if (File.Exists(filePath))
            {
                return true;
            }

            return Directory.Exists(filePath);
        }

        public static bool FileExistsOnDisk(this ModFileModule module, string rootAddonPath)
        {
            // Unlike PathExistsOnDisk, a directory does not count here, and a null name or root
            // returns false.
            if ((module.Foldername == null) || (rootAddonPath == null))
            {
                return false;
            }

            return File.Exists(Path.Combine(rootAddonPath, module.Foldername));
        }
    }
}
