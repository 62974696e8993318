using System.Collections.Generic;
using System.IO;

namespace Dratavo.Domain.Platform
{
    /// <summary>
    /// File system access kept behind an interface so domain code can be tested without disk
    /// access.
    /// </summary>
    public interface IFileSystemService
    {
        bool FileExists(string filePath);

        /// <summary>
        /// Copies the source file to target folder. Will overwrite if second bool is true.
        /// </summary>
        /// <param name="sourceFilePath">Source path of the file that should be copied</param>
        /// <param name="targetFolderPath">Target folder path. If no folder exist, it will be created.</param>
        string CopyFile(string sourceFilePath, string targetFolderPath, bool overwrite = false);

        /// <summary>
        /// Returns the MD5 hash of the file as a string.
        /// </summary>
        string GetFileMD5Hash(string filePath);
        /// <summary>
        /// Returns the SHA1 hash of the file as a string.
        /// </summary>
        string GetFileSHA1Hash(string filePath);

        string[] ReadAllLines(string filePath);

        string GetFullPath(string path);

        /// <summary>
        /// Compares two paths with the rules of the implementation rather than as plain strings.
        /// </summary>
        bool ArePathsEqual(string path1, string path2);

        FileInfo[] GetFiles(DirectoryInfo directoryInfo, string searchPattern, SearchOption searchOption);

        long GetFileLength(FileInfo pFile);

        string GetDirectoryName(string path);
        DirectoryInfo CreateFolder(string folderPath);
        /// <summary>
        /// Unlike CreateFolder, returns nothing and leaves an existing folder in place.
        /// </summary>
        void CreateFolderIfNotExist(string folderPath);

        /// <summary>
        /// Deletes target folder and all subfolders and files
        /// </summary>
        /// <param name="folderPath">Path of folder to delete</param>
        bool DeleteFolder(string folderPath, bool recursive = false);
        bool DeleteFile(string filePath);
        /// <summary>
        /// Unlike DeleteFile, the name says a missing file is tolerated.
        /// </summary>
        bool DeleteFileIfExists(string filePath);

        bool FolderExists(string folderPath);

        /// <summary>
        /// Returns a sequence of strings for the copied folder.
        /// </summary>
        IEnumerable<string> CopyFolder(string sourceFolderPath, string targetFolderPath, bool overwrite = false);
    }
}
