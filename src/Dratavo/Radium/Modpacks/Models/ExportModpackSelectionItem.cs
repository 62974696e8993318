/*
 * Builds a tree of folder and file nodes from a directory on disk and keeps a selection state on
 * each node for choosing what goes into an export. BuildTree walks the directory recursively and
 * then calls Initialize, which sets the parent links that SelectParents needs. SelectChildren
 * pushes a value down through a subtree, and SelectParents pushes true up to the root.
 * RefreshNullStates then works out each folder's state from its descendants, where null means a
 * mixed selection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dratavo.Logging;
using Dratavo.Radium.Extensions;

namespace Dratavo.Radium.Modpacks.Models
{
    public class ExportModpackSelectionItem
    {
        private bool _isDisabled;
        /// <summary>
        /// Three states: true is selected, false is deselected, and null is partly selected.
        /// </summary>
        private bool? _isSelected = false;
        private bool _isValid = true;
        private bool? _isUnknown;

        private ExportModpackSelectionItem _parent;

        public ExportModpackSelectionItem(string name, string path)
        {
            Name = name;
            Path = path;
            Children = new List<ExportModpackSelectionItem>();
        }
        
        public string Name { get; set; }
        public string Path { get; set; }
        public FolderSelectionType Type { get; set; }
        public bool IsDisabled
        {
            get => _isDisabled;
            set => _isDisabled = value;
        }

        public bool? IsSelected
        {
            get => _isSelected;
            set => _isSelected = value;
        }

        public bool IsValid
        {
            get => _isValid;
            set => _isValid = value;
        }

        public bool? IsUnknown
        {
            get => _isUnknown;
            set => _isUnknown = value;
        }

        public List<ExportModpackSelectionItem> Children { get; set; }
        
        /// <summary>
        /// Works bottom-up: the children are refreshed before this node is counted. A leaf returns
        /// at once and keeps its own value.
        /// </summary>
        public void RefreshNullStates()
        {
            if (Children.Count == 0)
            {
                return;
            }

            foreach (var n in Children)
            {
                n.RefreshNullStates();
            }

            // Only an explicit false counts as deselected, so a null (mixed) child counts as not
            // deselected. For example, with 3 nested items and 1 false, the node becomes null.
            // With all 3 false it becomes false, and with none false it becomes true.
            var deselectedCount = Children.SelectNestedChildren(t => t.Children).Count(t => t.IsSelected == false);
            var totalCount = Children.SelectNestedChildren(t => t.Children).Count();
            
            if (deselectedCount == totalCount)
            {
                _isSelected = false;
            }
            else if (deselectedCount == 0)
            {
                _isSelected = true;
            }
            else
            {
                _isSelected = null;
            }
        }

        /// <summary>
        /// Must run before SelectParents, because otherwise _parent stays null and no state moves
        /// upward.
        /// </summary>
        public void Initialize()
        {
            foreach (var ch in Children)
            {
                ch._parent = this;
                ch.Initialize();
            }
        }

        /// <summary>
        /// The node itself and every node below it get the same value, leaves included.
        /// </summary>
        public void SelectChildren(bool select)
        {
            _isSelected = select;
            
            if (Children.Count == 0)
            {
                return;
            }

            foreach (var ch in Children)
            {
                ch.SelectChildren(select);
            }
        }

        /// <summary>
        /// Only selecting moves up the tree: each ancestor up to the root is set to true.
        /// Deselecting leaves the parents unchanged.
        /// </summary>
        public void SelectParents(bool select)
        {
            if (_parent == null)
            {
                return;
            }

            if (select)
            {
                _parent.IsSelected = true;
                _parent.SelectParents(true);
            }
        }
        
        public class ExportModpackSelectionModel
        {
            /// <summary>
            /// Folder names that are dropped from the tree. The match is exact and case-sensitive.
            /// </summary>
            private static readonly string[] foldersToExclude = { "profileImage" };

            /// <summary>
            /// Returns null, after logging, if building the tree throws.
            /// </summary>
            public static ExportModpackSelectionItem BuildTree(string rootPath)
            {
                try
                {
                    var root = CreateFolderNode(new DirectoryInfo(rootPath));
                    root.Initialize();
                    return root;
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    return null;
                }
            }

            private static bool IsValidExportDirectory(DirectoryInfo dir)
            {
                if (foldersToExclude.Contains(dir.Name))
                {
                    return false;
                }

                // Hidden folders are left out. Files are not checked this way.
                if ((dir.Attributes.HasFlag(FileAttributes.Hidden) || string.IsNullOrEmpty(dir.Name)))
                {
                    return false;
                }
                
                return true;
            }

            private static ExportModpackSelectionItem CreateFolderNode(DirectoryInfo info)
            {
                try
                {
                    // The node's path is the full path from DirectoryInfo.
                    var folderNode = new ExportModpackSelectionItem(info.Name, info.FullName);

                    foreach (var dir in info.GetDirectories().Where(IsValidExportDirectory))
                    {
                        // A subfolder that fails to load gives null and is left out of the tree.
                        var childNode = CreateFolderNode(dir);
                        if (childNode != null)
                        {
                            folderNode.Children.Add(childNode);
                        }
                    }

                    foreach(var file in info.GetFiles())
                    {
                        var fileNode = new ExportModpackSelectionItem(file.Name, file.FullName);
                        
                        // Need to set custom types/settings
                        fileNode.Type = FolderSelectionType.File;
                        
                        // Prevent duplicate definitions in manifest json
                        if (new[] { "modpackinstance.json", "manifest.json", "modpackinstance.json", "modlist.html", ".fenlalia", "usernamecache.json" }.Contains(file.Name))
                        {
                            fileNode.IsDisabled = true;
                        }
                        
                        folderNode.Children.Add(fileNode);
                    }

                    return folderNode;
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    // A failure while listing this folder drops the whole node, including any
                    // children already built.
                    return null;
                }
            }
        }
    }
}
