/*
 * Adds string path helpers. IsWithinPathWhichFulfills tests the path and each ancestor up to the
 * root, so "C:\a\b" checks "C:\a\b", then "C:\a", then "C:\". The others wrap
 * Path.ChangeExtension.
 */
using System.IO;
using Dratavo.Extensions;

namespace Dratavo.Common.IO
{
	public static class PathExtensions
	{
		public static bool IsWithinPathWhichFulfills(this string path, System.Predicate<string> condition)
		{
			if (string.IsNullOrEmpty(path))
			{
				return false;
			}
			for (DirectoryInfo dir = new DirectoryInfo(path);
				dir != null;
				dir = dir.Parent)
			{
				if (condition(dir.FullName))
				{
					return true;
				}
			}
			return false;
		}

		public static string RemoveExtension(this string path)
		{
			return Path.ChangeExtension(path, null);
		}

		public static string ChangeExtension(this string path, string extension)
		{
			return Path.ChangeExtension(path, extension);
		}
	}
}
