/*
 * Groups path and file helpers: lock probing by exclusive open, recursive folder copying, path
 * normalization and relative paths, filename cleaning, environment-folder lookup and link
 * detection. On Windows, IsLink calls FindFirstFileW and FindClose through P/Invoke and reads the
 * reparse tag from the marshalled WIN32_FIND_DATAW. The shared regex, built when the type loads,
 * matches any character that filename or path rules reject, plus '!' and ','.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using FILETIME = System.Runtime.InteropServices.ComTypes.FILETIME;
using System.Text.RegularExpressions;
using Dratavo.Logging;
using Dratavo.Extensions;

namespace Dratavo.Common.IO
{
	public static class FileUtility
	{
		private static readonly string kInvalidJavaPathCharsRegEx = "\\!\\,";
		/// <summary>
		/// The escaped invalid characters and the extra "!," form one character class, so each
		/// match is a single character.
		/// </summary>
		private static readonly Regex _illegalPathCharsRegex = new Regex("[" + Regex.Escape(
		                                                                     new string(Path.GetInvalidFileNameChars())
		                                                                     + new string(Path.GetInvalidPathChars()))
		                                                                 + kInvalidJavaPathCharsRegEx + "]");

		/// <summary>
		/// Treats the file as locked when an exclusive read-write open fails. A missing file or
		/// folder is not locked; access denied or any other IOException counts as locked and is
		/// logged.
		/// </summary>
		public static bool IsFileLocked(this FileInfo file)
		{
			FileStream fileStream = null;
			try
			{
				fileStream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
			}
			catch (FileNotFoundException)
			{
				return false;
			}
			catch (DirectoryNotFoundException)
			{
				return false;
			}
			catch (UnauthorizedAccessException ex)
			{
				Dratavo.Logging.Logger.Warn(ex, $"File appears locked (access denied): {file.FullName}");
				return true;
			}
			catch (IOException ex)
			{
				Dratavo.Logging.Logger.Warn(ex, $"File appears locked: {file.FullName}");
				return true;
			}
			finally
			{
				fileStream?.Close();
			}

			return false;
		}

		/// <summary>
		/// Copies files first, then recurses into each subfolder. Subfolders whose names start with
		/// "." are skipped, but dot-named files are still copied.
		/// </summary>
		public static void CopyFolder(string sourceFolder, string destFolder, bool ignoreExceptions, bool overwrite = true)
		{
			if (!Directory.Exists(destFolder))
				Directory.CreateDirectory(destFolder);

			var files = Directory.EnumerateFiles(sourceFolder);
			foreach (string curFile in files)
			{
				string fileName = Path.GetFileName(curFile);
				if (fileName == null)
					continue;
				string dest = Path.Combine(destFolder, fileName);
				try
				{
					File.Copy(Dratavo.Extensions.PathExtensions.PatchForLongPathSupport(curFile), Dratavo.Extensions.PathExtensions.PatchForLongPathSupport(dest), overwrite);
				}
				catch (Exception ex)
				{
					// With ignoreExceptions the failed file is skipped without logging; otherwise
					// the error is logged and stops the whole copy.
					if (ignoreExceptions)
					{
						continue;
					}
					Dratavo.Logging.Logger.Error(ex, "File Copy Exception");
					throw;
				}
			}
			var folders = Directory.EnumerateDirectories(sourceFolder);
			foreach (string folder in folders)
			{
				string name = Path.GetFileName(folder);
				if (name == null || name.StartsWith("."))
					continue;
				string dest = Path.Combine(destFolder, name);
				CopyFolder(folder, dest, ignoreExceptions, overwrite);
			}
		}

		/// <summary>
		/// When checkExistence is set and the folder is missing, the input comes back unchanged;
		/// otherwise it becomes the full path with one trailing separator, so "C:\a" gives "C:\a\".
		/// </summary>
		public static string GetNormalizedPath(string path, bool checkExistence = true)
		{
			var info = new DirectoryInfo(path);
			if (checkExistence && !info.Exists)
				return path;
			path = info.FullName;
			if (!path.EndsWith(Path.DirectorySeparatorChar.ToString()))
				path += Path.DirectorySeparatorChar;
			return path;
		}

		public static string GetSafeFilename(string filename)
		{
			// Replaces each invalid filename character with '-', unlike CleanFilename, which drops
			// characters.
			return Path.GetInvalidFileNameChars().Aggregate(filename, (current, c) => current.Replace(c, '-'));
		}

		public static string GetEnvironmentFolderPath(string path)
		{
			// Removes every '%', so "%PERSONAL%" and "PERSONAL" resolve the same way; an unset
			// variable gives null.
			var key = path.Replace("%", string.Empty);
			if (key.Equals("PERSONAL", StringComparison.CurrentCultureIgnoreCase) || key.Equals("MYDOCUMENTS", StringComparison.InvariantCultureIgnoreCase))
			{
				return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
			}
			return Environment.GetEnvironmentVariable(key);
		}

		public static string GetRelativePath(string root, string path)
		{
			// Trims any trailing separators and then adds exactly one, so "C:\a" and "C:\a\" give
			// the same root.
			var fullRoot = Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			var fullPath = Path.GetFullPath(path);

			// The match is by whole folder names, so root "C:\\a" matches "C:\\a\\b\\x" and returns
			// "b\\x" without a leading separator; the root itself or a path outside it, such as
			// "C:\\ab\\x", gives an empty string.
			if (fullPath.StartsWith(fullRoot, StringComparison.InvariantCultureIgnoreCase))
			{
				return fullPath.Substring(fullRoot.Length);
			}

			return string.Empty;
		}

		public static string CleanFilename(string path)
		{
			return _illegalPathCharsRegex.Replace(path, "");
		}

		public static bool IsLink(this FileSystemInfo info)
		{
			var attributes = info.Attributes;
			// An attribute value of -1 or a missing reparse-point flag means the entry is not a
			// link.
			if (attributes == (FileAttributes)(-1) || !attributes.HasFlag(FileAttributes.ReparsePoint))
				return false;

			// Outside Windows, every reparse point counts as a link.
			if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
				return true;

			var kInvalidHandle = new IntPtr(-1);
			var handle = FindFirstFileW(info.FullName, out var findData);
			// If the find call fails, the entry is still treated as a link because the
			// reparse-point flag was already seen.
			if (handle == kInvalidHandle)
				return true;
			
			FindClose(handle);
			const uint kNameSurrogateReparseTag = 0x20000000;
			// With the reparse-point attribute set, dwReserved0 holds the reparse tag; the
			// name-surrogate bit separates link-like reparse points from other kinds.
			return (findData.dwReserved0 & kNameSurrogateReparseTag) != 0;
		}

		[DllImport("kernel32.dll", CharSet=CharSet.Unicode, SetLastError=true)]
		private static extern IntPtr FindFirstFileW(string fileName, out WIN32_FIND_DATAW findData);

		[DllImport("kernel32.dll")]
		private static extern bool FindClose(IntPtr findHandle);

		/// <summary>
		/// Field order and the fixed string sizes must match the native structure, or later fields
		/// such as dwReserved0 are read from the wrong offset.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
		private struct WIN32_FIND_DATAW
		{
			public uint dwFileAttributes;
			public FILETIME ftCreationTime;
			public FILETIME ftLastAccessTime;
			public FILETIME ftLastWriteTime;
			public uint nFileSizeHigh;
			public uint nFileSizeLow;
			public uint dwReserved0;
			public uint dwReserved1;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=260)]public string cFileName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=14)]public string cAlternateFileName;
		}
	}
}
