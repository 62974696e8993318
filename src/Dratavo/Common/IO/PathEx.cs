/*
 * Creates folders and streams through long-path-patched paths, checks whether a folder can be
 * written to, and clears read-only attributes. RemoveReadOnlyAttributeFromPath handles a file or a
 * folder. For a folder, RemoveDirReadonlyAttribute clears the root, then every file, then every
 * subfolder in the whole tree, and logs each failure and carries on instead of throwing.
 */
using System.IO;
using Dratavo.Extensions;
using Dratavo.Logging;

namespace Dratavo.Common.IO
{
	public static class PathEx
	{
		public static FileInfo CreateFileInfo(string fullFolderPath)
		{
			return new FileInfo(fullFolderPath);
		}

		public static void CreateDirectory(string path)
		{
			var pathWithLongPathSupport = Dratavo.Extensions.PathExtensions.PatchForLongPathSupport(path);
			Directory.CreateDirectory(pathWithLongPathSupport);
		}

		public static FileStream CreateFileStream(string path, FileMode mode)
		{
			var pathWithLongPathSupport = Dratavo.Extensions.PathExtensions.PatchForLongPathSupport(path);
			return new FileStream(pathWithLongPathSupport, mode);
		}

		public static bool HasWriteAccessToFolder(string folderPath)
		{
			// A random file name avoids clashing with existing files, and DeleteOnClose removes
			// the probe file as soon as it is disposed.
			var testFilePath = Path.Combine(folderPath, Path.GetRandomFileName());
			try
			{
				using (File.Create(testFilePath, 1, FileOptions.DeleteOnClose))
				{
					return true;
				}
			}
			catch
			{
				return false;
			}
		}

		public static void RemoveReadOnlyAttributeFromPath(string path)
		{
			// A path that is neither an existing file nor an existing folder is left alone.
			if (File.Exists(path))
			{
				try
				{
					FileEx.RemoveFileReadonlyAttribute(path);
				}
				catch (System.Exception ex)
				{
					Dratavo.Logging.Logger.Warn(ex, $"Failed removing readonly attribute from {path}");
				}
			}
			else if (Directory.Exists(path))
			{
				RemoveDirReadonlyAttribute(new DirectoryInfo(path));
			}
		}

		public static void RemoveDirReadonlyAttribute(DirectoryInfo rootDir)
		{
			var modifiedDirInfo = rootDir;
			// If patching the path or checking existence throws, the method goes on with the
			// original DirectoryInfo; it only returns early when the patched folder is known to be
			// missing.
			try
			{
				modifiedDirInfo = Dratavo.Extensions.PathExtensions.PatchForLongPathSupport(rootDir);
				if (!modifiedDirInfo.Exists)
				{
					return;
				}
			}
			catch (System.Exception ex)
			{
				Dratavo.Logging.Logger.Warn(ex, "Failed removing files readonly attribute");
			}
			Dratavo.Logging.Logger.Info("Removing ReadOnly attribute from folder " + rootDir.FullName);
			
			// Each stage has its own try so that a failure on the root or during one enumeration
			// does not stop the other stages.
			try
			{
				modifiedDirInfo.Attributes &= ~FileAttributes.ReadOnly;
			}
			catch (System.Exception ex)
			{
				Dratavo.Logging.Logger.Warn(ex, $"Failed removing readonly attribute from root folder {rootDir.FullName}");
			}

			try
			{
				RemoveReadonlyFromChildFiles(modifiedDirInfo);
			}
			catch (System.Exception ex)
			{
				Dratavo.Logging.Logger.Warn(ex, $"Failed removing readonly attribute from files in path {rootDir.FullName}");
			}

			try
			{
				RemoveReadonlyFromChildDirectories(modifiedDirInfo);
			}
			catch (System.Exception ex)
			{
				Dratavo.Logging.Logger.Warn(ex, $"Failed removing readonly attribute from directories in path {rootDir.FullName}");
			}
		}

		public static void RemoveReadonlyFromChildFiles(DirectoryInfo rootDir)
		{
			// AllDirectories reaches files at every depth; a per-file failure is logged, but an
			// exception raised by the enumeration itself goes to the caller.
			foreach (var file in rootDir.EnumerateFiles("*.*", System.IO.SearchOption.AllDirectories))
			{
				try
				{
					FileEx.RemoveFileReadonlyAttribute(file.FullName);
				}
				catch (System.Exception ex)
				{
					Dratavo.Logging.Logger.Warn(ex, $"Failed removing readonly attribute from {file.FullName}");
				}
			}
		}

		public static void RemoveReadonlyFromChildDirectories(DirectoryInfo rootDir)
		{
			// Covers subfolders at every depth, so together with the child-file pass the whole
			// tree below the root is cleared.
			foreach (var dir in rootDir.EnumerateDirectories("*.*", System.IO.SearchOption.AllDirectories))
			{
				try
				{
					dir.Attributes &= ~FileAttributes.ReadOnly;
				}
				catch (System.Exception ex)
				{
					Dratavo.Logging.Logger.Warn(ex, $"Failed removing readonly attribute from {dir.FullName}");
				}
			}
		}
	}
}
