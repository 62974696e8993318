using System;
using System.IO;
using System.Linq;
using Dratavo.Common.IO;
using Dratavo.Domain.IO;
using Dratavo.Domain.Projects.Files;

namespace Dratavo.TechService.IO
{
	/// <summary>
	/// Path rules of installed modules: a module is its folder (or file) under the game's mods
	/// root; folders of source control checkouts are working copies.
	/// </summary>
	public class PathExService : IPathExService
	{
		private static readonly string[] WorkingCopyMarkers = { ".git", ".svn", ".hg" };

		public void RemoveReadOnlyAttributeFromPath(string path) => PathEx.RemoveReadOnlyAttributeFromPath(path);

		public bool HasWriteAccessToFolder(string folderPath) => PathEx.HasWriteAccessToFolder(folderPath);

		public bool PathExistsOnDisk(ModFileModule module, string rootAddonPath)
		{
			var path = Path.Combine(rootAddonPath, module.Foldername);
			return Directory.Exists(path) || File.Exists(path);
		}

		public bool IsWorkingCopy(ModFileModule module, string rootPath)
		{
			var path = Path.Combine(rootPath, module.Foldername);
			return Directory.Exists(path) && WorkingCopyMarkers.Any(marker => Directory.Exists(Path.Combine(path, marker)));
		}

		/// <summary>
		/// Deletes the module's folder or file; without quickDelete, read-only attributes are
		/// removed first so that nothing inside blocks the delete.
		/// </summary>
		public void Delete(ModFileModule module, string rootModsFolderPath, bool quickDelete)
		{
			var path = Path.Combine(rootModsFolderPath, module.Foldername);
			if (!quickDelete)
			{
				RemoveReadOnlyAttributeFromPath(path);
			}

			if (Directory.Exists(path))
			{
				Directory.Delete(path, true);
			}
			else if (File.Exists(path))
			{
				File.Delete(path);
			}
		}

		public bool IsSamePath(string path1, string path2)
		{
			if (path1 == null || path2 == null)
			{
				return path1 == path2;
			}

			return string.Equals(
				Path.GetFullPath(path1).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar),
				Path.GetFullPath(path2).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar),
				Path.DirectorySeparatorChar == '\\' ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
		}

		/// <summary>
		/// dirPath\fileName when nothing stands there, else the first free "fileName (n)"; null
		/// when either part is missing. Nothing is created.
		/// </summary>
		public string GetAvailableFolderPath(string dirPath, string fileName)
		{
			if (string.IsNullOrWhiteSpace(dirPath) || string.IsNullOrWhiteSpace(fileName))
			{
				return null;
			}

			var path = Path.Combine(dirPath, fileName);
			for (var n = 1; Directory.Exists(path) || File.Exists(path); n++)
			{
				path = Path.Combine(dirPath, $"{fileName} ({n})");
			}

			return path;
		}
	}
}
