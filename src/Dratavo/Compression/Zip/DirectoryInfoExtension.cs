using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Diagnostics;
using Dratavo.Extensions;

namespace Dratavo.Compression.Zip
{
	public static class DirectoryInfoExtension
	{

		/// <summary>
		/// Extension method for DirectoryInfo.  This method will ensure that the directory exists.
		/// </summary>
		/// <param name="directory">DirectoryInfo object on which the EnsureExists() method will operate.</param>
		/// <returns>True, if the given directory existed before this check.  False, if the given directory did not exist before this check.</returns>
		public static bool EnsureExists(this DirectoryInfo directory)
		{
			if (directory == null) { throw new ArgumentNullException("directory"); }

			// The state is read before Create, so the return value reports whether the directory
			// existed before this call.
			bool exists = directory.Exists;

			if (!exists)
			{
				directory.Create();
			}

			return exists;
		}
		
		/// <summary>
		/// Check to see if the last char in the current string is included in the char[] chars param <br />
		/// </summary>
		/// <param name="chars">The char[] array to check against <br />
		/// Passing a string should be automatically converted to this type <br />
		/// Example: "\\?".ToCharArray()</param>
		public static bool IsLastCharIn(this string str, params char[] chars)
		{
			// A null str is not checked, so Length throws on it.
			if (chars == null || chars.Length == 0 || str.Length == 0)
			{
				return false;
			}

			char lastChar = str[str.Length - 1];

			return chars.Contains(lastChar);
		}

		/// <summary>
		/// Safetly get the ExitCode from a process object _without_ throwing an exception. <br />
		/// For example, when a process times out, invoking ExitCode will throw an exception. This method will get the exit code without that risk.
		/// </summary>
		/// <param name="process">The process to retrieve the exit code from</param>
		/// <returns>Null if the ExitCode cannot be retrieved</returns>
		public static int? SafeExitCode(this Process process)
		{
			return SafeGet(() => (int?)process.ExitCode);
		}

		/// <summary>
		/// Safely invoke a getter _without_ throwing an exception.
		/// </summary>
		/// <typeparam name="T">the type of object being retrieved</typeparam>
		/// <param name="getter">a function that get something of Type <typeparamref name="T"/>. This method will execute it in a try-catch that swallows exceptions.</param>
		/// <param name="exceptionValue">the value to return when an exception is thrown</param>
		/// <returns>the result of <paramref name="getter"/> or <paramref name="exceptionValue"/></returns>
		public static T SafeGet<T>(Func<T> getter, T exceptionValue = default(T))
		{
			try
			{
				return getter();
			}
			catch
			{
				// Any exception from the getter is swallowed, including ones unrelated to what is
				// being read.
				return exceptionValue;
			}
		}

		/// <summary>
		/// Returns a read-only collection of all files in the specified directory and its subdirectories, with no duplicate elements.
		/// File paths are specified relative to the given directory and using forward slash ('/') path separators even on Windows. (I.e., a Windows path like "/foo/bar/biz.txt" would be returned as "foo/bar/biz.txt").
		/// </summary>
		public static ISet<string> GetAllFilePaths(this DirectoryInfo dir)
		{
			// A HashSet is used so each relative path appears only once.
			var result = new HashSet<string>();
			CollectFilePaths(dir, dir, result);
			return result;
		}

		private static void CollectFilePaths(DirectoryInfo baseDir, DirectoryInfo dir, ISet<string> filePaths)
		{
			int directoryPathLength = baseDir.FullName.Length;
			foreach (FileInfo file in dir.EnumerateFiles())
			{
				// The +1 skips the separator after the base path. For example, base "/x" and file
				// "/x/y/z.txt" give "y/z.txt".
				var relativePath = file.FullName.Substring(directoryPathLength + 1);
				filePaths.Add(relativePath.ToForwardSlashSeparators());
			}
			foreach (DirectoryInfo subDir in dir.EnumerateDirectories())
			{
				CollectFilePaths(baseDir, subDir, filePaths);
			}
		}
	}
}
