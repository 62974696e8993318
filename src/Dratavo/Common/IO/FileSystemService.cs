/*
 * Wraps System.IO file and folder operations behind IFileSystemService, through a class that keeps
 * no state of its own. Existence checks, copies, deletes, hashing and path helpers mostly pass
 * straight through to the framework. The copy methods create missing target folders first. The
 * delete methods return false for a missing item instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace Dratavo.Common.IO
{
	public class FileSystemService : IFileSystemService
	{
		#region Synchronous methods
		public bool FileExists(string filePath)
		{
			return System.IO.File.Exists(filePath);
		}

		/// <summary>
		/// Throws FileNotFoundException when the source is missing and creates the target folder if
		/// needed; with overwrite false, an existing target file makes CopyTo throw.
		/// </summary>
		public string CopyFile(string sourceFilePath, string targetFolderPath, bool overwrite = false)
		{
			var sourceFile = new FileInfo(sourceFilePath);
			if (!sourceFile.Exists)
			{
				throw new FileNotFoundException(sourceFilePath);
			}

			var targetFolder = new DirectoryInfo(targetFolderPath);
			if (!targetFolder.Exists)
			{
				targetFolder.Create();
			}

			var targetFilePath = System.IO.Path.Combine(targetFolder.FullName, sourceFile.Name);
			sourceFile.CopyTo(targetFilePath, overwrite);

			// Only the bare name is returned, e.g. copying C:\in\a.txt into C:\out gives "a.txt",
			// not the target path.
			return sourceFile.Name;
		}

		public bool DeleteFile(string filePath)
		{
			var file = new FileInfo(filePath);
			if (!file.Exists)
			{
				return false;
			}

			file.Delete();
			return true;
		}

		public string GetFileMD5Hash(string filePath)
		{
			using (var md5 = MD5.Create())
			{
				using (var stream = File.OpenRead(filePath))
				{
					var hash = md5.ComputeHash(stream);
					// BitConverter yields text like "AB-01-..."; removing the dashes and lowering
					// gives plain hex such as "ab01...", 32 characters for MD5.
					return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
				}
			}
		}

		public string GetFileSHA1Hash(string filePath)
		{
			using (var sha1 = SHA1.Create())
			{
				using (var stream = File.OpenRead(filePath))
				{
					var hash = sha1.ComputeHash(stream);
					// Same formatting as the MD5 method, giving 40 hex characters.
					return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
				}
			}
		}

		public string[] ReadAllLines(string filePath)
		{
			return System.IO.File.ReadAllLines(filePath);
		}

		/// <summary>
		/// Produces the full path.
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		public string GetFullPath(string path)
		{
			return System.IO.Path.GetFullPath(path);
		}

		/// <summary>
		/// Tests to see if the specified paths are equal.
		/// </summary>
		/// <param name="path1"></param>
		/// <param name="path2"></param>
		/// <returns></returns>
		public bool ArePathsEqual(string path1, string path2)
		{
			// Handles two nulls or identical strings before normalizing, since GetFullPath throws
			// on null.
			if (path1 == path2)
			{
				return true;
			}


			if ((path1 == null) || (path2 == null))
			{
				return false;
			}

			// Compares the resolved absolute paths with ordinal, case-sensitive string equality,
			// so "a\..\b" matches "b" but paths differing only in letter case do not.
			return (GetFullPath(path1) == GetFullPath(path2));
		}

		public FileInfo[] GetFiles(DirectoryInfo directoryInfo, string searchPattern, SearchOption searchOption)
		{
			// A null or empty pattern falls back to "*.*".
			return directoryInfo.GetFiles(string.IsNullOrEmpty(searchPattern) ? "*.*" : searchPattern, searchOption);
		}

		public long GetFileLength(FileInfo pFile)
		{
			return pFile.Length;
		}

		public string GetDirectoryName(string path)
		{
			return System.IO.Path.GetDirectoryName(path);
		}

		public DirectoryInfo CreateFolder(string folderPath)
		{
			return System.IO.Directory.CreateDirectory(Dratavo.Extensions.PathExtensions.PatchForLongPathSupport(folderPath));
		}

		public void CreateFolderIfNotExist(string folderPath)
		{
			// The check uses the path as given, while CreateFolder first passes it through
			// PathExtensions.PatchForLongPathSupport.
			if (System.IO.Directory.Exists(folderPath))
			{
				return;
			}
			CreateFolder(folderPath);
		}

		public bool FolderExists(string folderPath)
		{
			return System.IO.Directory.Exists(folderPath);
		}

		public bool DeleteFolder(string folderPath, bool recursive = false)
		{
			var folder = new DirectoryInfo(folderPath);
			if (!folder.Exists)
			{
				return false;
			}

			// Without recursive, Delete throws if the folder is not empty.
			folder.Delete(recursive);
			return true;
		}

		public IEnumerable<string> CopyFolder(string sourceFolderPath, string targetFolderPath, bool overwrite = false)
		{
			var sourceFolder = new DirectoryInfo(sourceFolderPath);
			var targetFolder = new DirectoryInfo(targetFolderPath);
			// Files from every subfolder are gathered first, so an empty source tree returns an
			// empty sequence without creating the target folder.
			var files = sourceFolder.GetFiles("*", SearchOption.AllDirectories);
			if (files.Length == 0)
			{
				return Enumerable.Empty<string>();
			}

			if (!targetFolder.Exists)
			{
				targetFolder.Create();
			}

			var sourceFileNames = new List<string>();
			foreach (var sourceFile in files)
			{
				// Strips the source root, e.g. source C:\src and file C:\src\sub\x.txt give
				// \sub\x.txt; the leading separator is removed so Path.Combine does not treat the
				// result as rooted.
				var relativeFilePath = sourceFile.FullName.Substring(sourceFolder.FullName.Length);
				if (relativeFilePath.StartsWith($"{Path.DirectorySeparatorChar}"))
				{
					relativeFilePath = relativeFilePath.Substring(1);
				}

				var destinationFilePath = System.IO.Path.Combine(targetFolder.FullName, relativeFilePath);
				var destinationDir = Path.GetDirectoryName(destinationFilePath);
				if (!Directory.Exists(destinationDir))
				{
					Directory.CreateDirectory(destinationDir);
				}

				var destinationFile = new FileInfo(destinationFilePath);
				// Dot-prefixed files are skipped and left out of the result, though their
				// destination folder has already been created.
				if (destinationFile.Name?.StartsWith(".") == false)
				{
					sourceFile.CopyTo(destinationFilePath, overwrite);
					// Only the bare name is recorded, so same-named files from different
					// subfolders appear more than once.
					sourceFileNames.Add(sourceFile.Name);
				}
			}

			return sourceFileNames;
		}
		#endregion
	}
}
