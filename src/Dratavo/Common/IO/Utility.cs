/*
 * Manages a temporary area for the process: a root folder under the system temp path, named once
 * from a random token; a working subfolder beneath it; and a counter that names temp files by
 * number. TempPath creates or recreates the working folder when needed and reseeds the counter
 * from names already in it, so numbered names skip existing entries. Also holds helpers for
 * trailing slashes, "name (n)" unique names and disk-full detection on exceptions.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;

namespace Dratavo.Common.IO
{
	public static class Utility
	{
		/// <summary>
		/// Set once when the type loads, so every TempPath in this process lives under the same
		/// root.
		/// </summary>
		private static readonly string _rootTempFolderName = $"CF_{NextGuid}";
		private static string _tempPath;
		private static volatile int _uniqueNumber;

		public static string NextGuid
		{
			get
			{
				// A 16-byte GUID in Base64 is 24 characters ending in "=="; removing '/', '+' and
				// '=' leaves at most 22 characters that are safe in file names.
				return Regex.Replace(Convert.ToBase64String(Guid.NewGuid().ToByteArray()), "[/+=]", string.Empty);
			}
		}

		public static string TempPath
		{
			get
			{
				// If the cached folder was deleted, it is recreated and the counter reseeded from
				// it.
				if (_tempPath != null)
				{
					if (Directory.Exists(_tempPath))
					{
						return _tempPath;
					}
					Directory.CreateDirectory(_tempPath);
					InitializeUniqueNumber(_tempPath);
				}
				else
				{
					// On first use a new random subfolder is created and the counter seeded from
					// its contents.
					var path = Path.Combine(TempPathRoot, NextGuid);
					if (!Directory.Exists(path))
					{
						Directory.CreateDirectory(path);
						InitializeUniqueNumber(path);
					}
					_tempPath = path;
				}
				return _tempPath;
			}
		}

		public static string TempPathRoot => Path.Combine(Path.GetTempPath(), _rootTempFolderName);

		/// <summary>
		/// Interlocked.Increment gives each caller a distinct value; the first call after a reset
		/// to 0 returns 1.
		/// </summary>
		public static int UniqueNumber => Interlocked.Increment(ref _uniqueNumber);

		public static string GetNextTempfile(string fileExtension)
		{
			var path = string.Empty;
			do
			{
				// Keeps drawing numbers until neither the file nor a folder with the bare number
				// exists.
				path = Path.Combine(TempPath, UniqueNumber.ToString()) + fileExtension;
			} while (!IsSafeTempFile(path, fileExtension));
			return path;
		}

		private static bool IsSafeTempFile(string path, string fileExtension)
		{
			if (!File.Exists(path))
				return !Directory.Exists(path.Remove(path.Length - fileExtension.Length));
			return false;
		}

		public static string GetNextTempFolder()
		{
			return FileUtility.GetNormalizedPath(Path.Combine(TempPath, NextGuid));
		}

		private static void InitializeUniqueNumber(string tempPathString)
		{
			var info = new DirectoryInfo(tempPathString);
			if (!info.Exists)
				return;
			try
			{
				// Files are compared without their extension, so "12.tmp" counts as 12.
				var files = info.EnumerateFiles().Select(f => Path.GetFileNameWithoutExtension(f.Name));
				var dirs = info.EnumerateDirectories().Select(d => d.Name);
				var values = files.Union(dirs).Select(str => int.TryParse(str, out var number) ? number : -1);
				// Seeds the counter with the highest numeric name, so the next UniqueNumber is one
				// past it; with no numeric names, Max throws on the empty sequence and the catch
				// resets the counter to 0.
				_uniqueNumber = values.Where(value => value >= 0).Max();
			}
			catch
			{
				_uniqueNumber = 0;
			}
		}

		public static string StripTrailingSlash(string path)
		{
			if (string.IsNullOrEmpty(path)) 
				return path;
			// Removes only one trailing '/' or '\', so "a//" becomes "a/".
			if (path.EndsWith("/") || path.EndsWith("\\")) 
				path = path.Substring(0, path.Length - 1);
			return path;
		}

		public static string GetAvailableName(System.Collections.Generic.IEnumerable<string> existingNames, string baseName)
		{
			// Returns baseName if it is free; otherwise it finds the lowest "baseName (n)" not yet
			// used. For {"Mod", "Mod (1)", "Mod (3)"} and "Mod", the used set is {1, 3} and the
			// result is "Mod (2)". Matching is case-sensitive.
			var set = new System.Collections.Generic.HashSet<string>(existingNames);
			if (!set.Contains(baseName))
			{
				return baseName;
			}
			string pattern = "^" + System.Text.RegularExpressions.Regex.Escape(baseName) + "(?: \\((\\d+)\\))?$";
			var usedIndices = new System.Collections.Generic.HashSet<int>();
			System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(pattern);
			foreach (string value in set)
			{
				System.Text.RegularExpressions.Match match = regex.Match(value);
				// The bare base name matches without a number group, so it adds no index.
				if (match.Success && match.Groups[1].Success)
				{
					usedIndices.Add(System.Convert.ToInt32(match.Groups[1].Value));
				}
			}
			int index = 1;
			while (usedIndices.Contains(index))
			{
				index++;
			}
			return $"{baseName} ({index})";
		}

		public static bool IsExceptionIsDiskFull(this System.Exception ex)
		{
			if (ex == null)
			{
				return false;
			}
			// An AggregateException counts if any of its inner exceptions counts, checked
			// recursively.
			if (ex is System.AggregateException && ((System.AggregateException)ex).InnerExceptions.Any(IsExceptionIsDiskFull))
			{
				return true;
			}
			// On Windows, two fixed HResult values are treated as disk full.
			if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) 
				&& (
					ex.HResult == -2147024857
					|| ex.HResult == -2147024784
				)
			)
			{
				return true;
			}
			// On macOS or Linux, an IOException with HResult 28 is treated as disk full.
			if (ex is IOException && ex.HResult == 28 && 
				(RuntimeInformation.IsOSPlatform(OSPlatform.OSX) || RuntimeInformation.IsOSPlatform(OSPlatform.Linux)))
			{
				return true;
			}
			// Otherwise the check walks down the InnerException chain until it hits null, which
			// gives false.
			return IsExceptionIsDiskFull(ex.InnerException);
		}

		public static string GetUserProfilePath()
		{
			return Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
		}
	}
}
