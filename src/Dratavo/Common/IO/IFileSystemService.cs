/*
 * Declares the file and folder operations that FileSystemService implements, so callers can depend
 * on this contract rather than on the class.
 */
using System.Collections.Generic;
using System.IO;

namespace Dratavo.Common.IO
{
	public interface IFileSystemService
	{
		bool FileExists(string filePath);
		/// <summary>
		/// Returns the copied file's name, not the path it was written to.
		/// </summary>
		string CopyFile(string sourceFilePath, string targetFolderPath, bool overwrite = false);
		string GetFileMD5Hash(string filePath);
		string GetFileSHA1Hash(string filePath);
		string[] ReadAllLines(string filePath);
		string GetFullPath(string path);
		bool ArePathsEqual(string path1, string path2);
		FileInfo[] GetFiles(DirectoryInfo directoryInfo, string searchPattern, SearchOption searchOption);
		long GetFileLength(FileInfo pFile);
		string GetDirectoryName(string path);
		DirectoryInfo CreateFolder(string folderPath);
		void CreateFolderIfNotExist(string folderPath);
		/// <summary>
		/// Both deletes return false when the item is missing instead of throwing.
		/// </summary>
		bool DeleteFolder(string folderPath, bool recursive = false);
		bool DeleteFile(string filePath);
		bool FolderExists(string folderPath);
		/// <summary>
		/// Returns copied file names, excluding dot-prefixed files, and is empty when the source
		/// holds no files.
		/// </summary>
		IEnumerable<string> CopyFolder(string sourceFolderPath, string targetFolderPath, bool overwrite = false);
	}
}
