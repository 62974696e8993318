using System;
using System.IO;

namespace Dratavo.Common.Extensions
{
	public static class FileSystemInfoExtensions
	{
		/// <summary>
		/// The path of the entry below the root, without a leading separator, so that
		/// Path.Combine(root, result) gives the entry back. An entry outside the root gives its
		/// full path.
		/// </summary>
		public static string GetRelativePath(this FileSystemInfo entry, DirectoryInfo root)
		{
			string fullPath = Path.GetFullPath(entry.FullName);
			string fullRoot = Path.GetFullPath(root.FullName).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			return fullPath.StartsWith(fullRoot, StringComparison.OrdinalIgnoreCase) ? fullPath.Substring(fullRoot.Length) : fullPath;
		}
	}
}
