/*
 * Builds a selection tree that mirrors a folder on disk and spreads selection through it.
 * BuildTree has CreateFolderNode walk the folders recursively and skip excluded entries, then
 * calls Initialize to link each child to its parent. SelectChildren pushes a choice down a
 * subtree. SelectParents pushes a selection up through the ancestors, which only works once
 * Initialize has set the parent links.
 */
using Dratavo.Domain.IO;
using Dratavo.Domain.Projects.Files;
using Dratavo.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Dratavo.Domain.Modpacks.Export
{
	public class ExportModpackSelectionItem
	{
		private bool _isDisabled;

		private bool? _isUnknown;

		/// <summary>
		/// Null on the root, and null on every node until Initialize has run on its parent.
		/// </summary>
		private ExportModpackSelectionItem _parent;

		private bool? _allowModDistribution;

		private ExportDisabledReason _exportDisabledReason;

		/// <summary>
		/// Starts as false. The value is nullable, but this code only ever writes true or false to
		/// it.
		/// </summary>
		private bool? _isSelected = false;

		private bool _isValid = true;

		public string Name { get; set; }

		public string Path { get; set; }

		/// <summary>
		/// Defaults to Folder, the first enum value. CreateFolderNode sets File only on nodes made
		/// from files.
		/// </summary>
		public FolderSelectionType Type { get; set; }

		public bool IsDisabled
		{
			get
			{
				return _isDisabled;
			}
			set
			{
				_isDisabled = value;
			}
		}

		public ExportDisabledReason ExportDisabledReason
		{
			get
			{
				return _exportDisabledReason;
			}
			set
			{
				_exportDisabledReason = value;
			}
		}

		public bool? IsSelected
		{
			get
			{
				return _isSelected;
			}
			set
			{
				_isSelected = value;
			}
		}

		public bool IsValid
		{
			get
			{
				return _isValid;
			}
			set
			{
				_isValid = value;
			}
		}

		public bool? IsUnknown
		{
			get
			{
				return _isUnknown;
			}
			set
			{
				_isUnknown = value;
			}
		}

		public bool? AllowModDistribution
		{
			get
			{
				return _allowModDistribution;
			}
			set
			{
				_allowModDistribution = value;
			}
		}

		public FileEnvironmentType? EnvironmentType { get; set; }

		public List<ExportModpackSelectionItem> Children { get; set; }

		public ExportModpackSelectionItem(string name, string path)
		{
			Name = name;
			Path = path;
			Children = new List<ExportModpackSelectionItem>();
		}

		/// <summary>
		/// Runs depth first, so one call on the root links every descendant. It must run after
		/// Children is filled; otherwise SelectParents finds no parent and does nothing.
		/// </summary>
		public void Initialize()
		{
			foreach (ExportModpackSelectionItem child in Children)
			{
				child._parent = this;
				child.Initialize();
			}
		}

		/// <summary>
		/// Writes the same value to this node and, recursively, to every descendant. For example,
		/// deselecting a folder clears every file beneath it.
		/// </summary>
		public void SelectChildren(bool select)
		{
			_isSelected = select;
			if (Children.Count == 0)
			{
				return;
			}
			foreach (ExportModpackSelectionItem child in Children)
			{
				child.SelectChildren(select);
			}
		}

		/// <summary>
		/// Acts only when selecting: it sets each ancestor up to the root to true. For a/b/c.txt,
		/// selecting c.txt marks b and then a. Passing false leaves the ancestors unchanged.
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
				_parent.SelectParents(select: true);
			}
		}

		public class ExportModpackSelectionModel
		{
			/// <summary>
			/// Matched against the folder name with the default string comparer, so the match is
			/// case-sensitive, unlike the file list below.
			/// </summary>
			private static string[] foldersToExclude = new string[1]
			{
				"profileImage"
			};

			/// <summary>
			/// Case-insensitive, so "Thumbs.db" and "THUMBS.DB" are also skipped.
			/// </summary>
			private static readonly HashSet<string> filesToExclude = new HashSet<string>(new string[3]
			{
				"desktop.ini",
				"thumbs.db",
				".DS_Store"
			}, StringComparer.OrdinalIgnoreCase);

			/// <summary>
			/// Returns null and logs the error if building or initializing the tree throws.
			/// </summary>
			public static ExportModpackSelectionItem BuildTree(string rootPath)
			{
				try
				{
					DirectoryInfo directoryInfo = new DirectoryInfo(rootPath);
					ExportModpackSelectionItem exportModpackSelectionItem = CreateFolderNode(directoryInfo);
					exportModpackSelectionItem.Initialize();
					return exportModpackSelectionItem;
				}
				catch (Exception ex)
				{
					Logger.Error(ex);
					return null;
				}
			}

			/// <summary>
			/// Rejects a folder whose name is in the exclusion list, whose Hidden attribute is set
			/// or whose name is empty.
			/// </summary>
			private static bool IsValidExportDirectory(DirectoryInfo dir)
			{
				if (foldersToExclude.Contains(dir.Name))
				{
					return false;
				}
				if (dir.Attributes.HasFlag(FileAttributes.Hidden) || string.IsNullOrEmpty(dir.Name))
				{
					return false;
				}
				return true;
			}

			/// <summary>
			/// Adds subfolders first and files after, so each node's folders come before its files.
			/// If a level throws, the error is logged and null is returned for that node.
			/// </summary>
			private static ExportModpackSelectionItem CreateFolderNode(DirectoryInfo info)
			{
				try
				{
					ExportModpackSelectionItem exportModpackSelectionItem = new ExportModpackSelectionItem(info.Name, info.FullName);
					string[] disabledFiles = ModpackConstants.DisabledFiles;
					foreach (DirectoryInfo directory in from dir in info.EnumerateDirectories()
												   where IsValidExportDirectory(dir)
												   select dir)
					{
						ExportModpackSelectionItem folderNode = CreateFolderNode(directory);
						exportModpackSelectionItem.Children.Add(folderNode);
					}
					foreach (FileInfo file in info.EnumerateFiles())
					{
						if (!filesToExclude.Contains(file.Name))
						{
							ExportModpackSelectionItem fileNode = new ExportModpackSelectionItem(file.Name, file.FullName);
							fileNode.Type = FolderSelectionType.File;
							// Disabled files stay in the tree with IsDisabled set rather than
							// being dropped. They are matched by exact file name.
							if (disabledFiles.Contains(file.Name))
							{
								fileNode.IsDisabled = true;
							}
							exportModpackSelectionItem.Children.Add(fileNode);
						}
					}
					return exportModpackSelectionItem;
				}
				catch (Exception ex)
				{
					Logger.Error(ex);
					return null;
				}
			}
		}
	}
}
