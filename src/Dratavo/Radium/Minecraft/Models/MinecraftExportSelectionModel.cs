using Dratavo.Common.Base;
using Dratavo.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Dratavo.Radium.Extensions;

namespace Dratavo.Radium.Minecraft.Models
{
    // This model is used for modpack exports.  It is designed to be bound to a TreeView in the UI
    // with a checkbox next to each item.
    public class MinecraftExportSelectionModel : BaseClass
    {
        // List of folders to always exclude from modpack export.
        private static string[] foldersToExclude = new string[] { "profileImage" };

        // Use to build file tree for export file selection UI
        // This happens before a view is populated
        public static MinecraftExportSelectionItem[] BuildTree(string rootPath)
        {
            // Any failure is logged and gives null rather than an empty array, so callers must
            // check for null.
            try
            {
                // Recursively scan the file tree
                // Returns a root node, in our case .minecraft folder.
                var result = CreateFolderNode(new DirectoryInfo(rootPath));

                // Finish by setting the parent of each node.
                // This needs to happen after the base file is built.
                result.Initialize();

                // The tree is returned as a one-item array holding the scanned root folder, which
                // suits a bound item source.
                return new[] { result };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }

        // Filter folders that don't belong in the export tree.
        private static bool IsValidExportDirectory(DirectoryInfo dir)
        {
            // The match is exact and case-sensitive against the folder name only, not the full
            // path.
            if (foldersToExclude.Contains(dir.Name))
            {
                return false;
            }

            // Skip hidden and invalid directories
            if (dir.Attributes.HasFlag(FileAttributes.Hidden) ||
               string.IsNullOrEmpty(dir.Name) ||
               dir.Name.StartsWith("."))
            {
                return false;
            }

            return true;
        }

        // Use to recursively build a directory node.
        // This includes files and all child folders.
        // Excluded, hidden and invalid folders are not included.
        private static MinecraftExportSelectionItem CreateFolderNode(DirectoryInfo info)
        {
            // A folder that cannot be read is dropped with its whole subtree, because the caller
            // skips null child nodes. Its siblings are still listed.
            try
            {
                var folderNode = new MinecraftExportSelectionItem(info.Name, info.FullName);

                // Get and add valid child folders
                var directories = info.GetDirectories().Where(IsValidExportDirectory);
                foreach (var directory in directories)
                {
                    var childNode = CreateFolderNode(directory);
                    if (childNode != null)
                    {
                        folderNode.Children.Add(childNode);
                    }
                }

                // Get and add child files
                var files = info.GetFiles();
                foreach (var file in files)
                {
                    var fileNode = new MinecraftExportSelectionItem(file.Name, file.FullName);

                    // Disallowed exports.
                    if (new string[] { "minecraftinstance.json", "manifest.json", "minecraftinstance.json", "modlist.html", ".fenlalia", "usernamecache.json" }.Contains(file.Name))
                    {
                        fileNode.IsDisabled = true;
                    }

                    // Mods must have an unknown state
                    if (folderNode.Name == "mods")
                    {
                        fileNode.IsUnknown = true;
                    }

                    folderNode.Children.Add(fileNode);
                }

                return folderNode;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }
    }
}
