using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.Domain.IO;

namespace Dratavo.TechService.IO
{
	/// <summary>
	/// The file system as the domain sees it: the common service's operations (hashes, folders,
	/// copies to a folder) plus moves, renames, text and byte files, shortcuts and drive details.
	/// </summary>
	public class FileSystemService : Dratavo.Common.IO.FileSystemService, IFileSystemService
	{
		/// <summary>
		/// Copies into the folder and returns the file's name, as the common service does.
		/// </summary>
		public string CopyFileToFolder(string sourceFilePath, string targetFolderPath, bool overwrite = false)
			=> base.CopyFile(sourceFilePath, targetFolderPath, overwrite);

		/// <summary>
		/// Copies to the full destination path and returns that path.
		/// </summary>
		string IFileSystemService.CopyFile(string sourceFilePath, string destinationFile, bool overwrite)
		{
			CreateParentFolder(destinationFile);
			File.Copy(sourceFilePath, destinationFile, overwrite);
			return destinationFile;
		}

		public void WriteFileBytes(string filePath, byte[] bytes)
		{
			CreateParentFolder(filePath);
			File.WriteAllBytes(filePath, bytes);
		}

		/// <summary>
		/// Writes an internet shortcut "linkName.url" into the destination folder that opens url,
		/// with the icon file when one is given.
		/// </summary>
		public void CreateShortcut(string linkName, string url, string destination, string iconFilePath)
		{
			var lines = new List<string> { "[InternetShortcut]", "URL=" + url };
			if (!string.IsNullOrEmpty(iconFilePath))
			{
				lines.Add("IconIndex=0");
				lines.Add("IconFile=" + iconFilePath);
			}

			Directory.CreateDirectory(destination);
			File.WriteAllLines(Path.Combine(destination, linkName + ".url"), lines);
		}

		public string ReadFile(string filePath) => File.ReadAllText(filePath);

		public void WriteFile(string filePath, string file)
		{
			CreateParentFolder(filePath);
			File.WriteAllText(filePath, file);
		}

		public void AppendFile(string filePath, string content)
		{
			CreateParentFolder(filePath);
			File.AppendAllText(filePath, content);
		}

		public async Task MoveDirectoryAsync(string sourceDir, string destDir, bool copyFallback = true)
		{
			try
			{
				Directory.Move(sourceDir, destDir);
			}
			catch (IOException) when (copyFallback)
			{
				// A move across volumes (or one that the system refuses) becomes copy and delete.
				await CopyDirectoryAsync(sourceDir, destDir);
				Directory.Delete(sourceDir, true);
			}
		}

		public async Task MoveDirectoryWithRetriesAsync(string sourceDir, string destinationDir, int maxRetries = 5, int delayMs = 500)
		{
			for (var attempt = 1; ; attempt++)
			{
				try
				{
					await MoveDirectoryAsync(sourceDir, destinationDir);
					return;
				}
				catch (Exception ex) when (attempt < maxRetries && (ex is IOException || ex is UnauthorizedAccessException))
				{
					await Task.Delay(delayMs);
				}
			}
		}

		public Task CopyDirectoryAsync(string sourceDir, string destDir)
		{
			return Task.Run(() =>
			{
				var source = new DirectoryInfo(sourceDir);
				if (!source.Exists)
				{
					throw new DirectoryNotFoundException(sourceDir);
				}

				Directory.CreateDirectory(destDir);
				foreach (var dir in source.GetDirectories("*", SearchOption.AllDirectories))
				{
					Directory.CreateDirectory(Path.Combine(destDir, dir.FullName.Substring(source.FullName.Length).TrimStart(Path.DirectorySeparatorChar)));
				}

				foreach (var file in source.GetFiles("*", SearchOption.AllDirectories))
				{
					file.CopyTo(Path.Combine(destDir, file.FullName.Substring(source.FullName.Length).TrimStart(Path.DirectorySeparatorChar)), true);
				}
			});
		}

		public async Task CopyFileAsync(string sourceFile, string destFile)
		{
			CreateParentFolder(destFile);
			using (var source = new FileStream(sourceFile, FileMode.Open, FileAccess.Read, FileShare.Read, 81920, true))
			using (var destination = new FileStream(destFile, FileMode.Create, FileAccess.Write, FileShare.None, 81920, true))
			{
				await source.CopyToAsync(destination);
			}
		}

		public void Rename(string oldPath, string newPath, bool copyFallback = true)
		{
			if (Directory.Exists(oldPath))
			{
				MoveDirectoryAsync(oldPath, newPath, copyFallback).GetAwaiter().GetResult();
				return;
			}

			try
			{
				File.Move(oldPath, newPath);
			}
			catch (IOException) when (copyFallback && File.Exists(oldPath) && !File.Exists(newPath))
			{
				File.Copy(oldPath, newPath);
				File.Delete(oldPath);
			}
		}

		/// <summary>
		/// Puts the source file or folder in the destination's place; what stood there is removed.
		/// </summary>
		public void Replace(string sourcePath, string destinationPath)
		{
			if (Directory.Exists(sourcePath))
			{
				if (Directory.Exists(destinationPath))
				{
					Directory.Delete(destinationPath, true);
				}

				Directory.Move(sourcePath, destinationPath);
				return;
			}

			if (File.Exists(sourcePath))
			{
				DeleteFileIfExists(destinationPath);
			}

			File.Move(sourcePath, destinationPath);
		}

		public bool DeleteFileIfExists(string filePath) => File.Exists(filePath) && DeleteFile(filePath);

		public FileInfo GetFileInfo(string path) => new FileInfo(path);

		public DirectoryInfo GetDirectoryInfo(string path) => new DirectoryInfo(path);

		public DriveInfo GetDriveInfo(string path) => new DriveInfo(Path.GetPathRoot(Path.GetFullPath(path)));

		/// <summary>
		/// The folders directly under rootPath that carry the hidden attribute.
		/// </summary>
		public IEnumerable<string> GetHiddenDirectories(string rootPath)
		{
			return new DirectoryInfo(rootPath).GetDirectories()
				.Where(dir => dir.Attributes.HasFlag(FileAttributes.Hidden))
				.Select(dir => dir.FullName);
		}

		private static void CreateParentFolder(string filePath)
		{
			var folder = Path.GetDirectoryName(filePath);
			if (!string.IsNullOrEmpty(folder))
			{
				Directory.CreateDirectory(folder);
			}
		}
	}
}
