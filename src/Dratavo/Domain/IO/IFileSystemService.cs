using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Dratavo.Domain.Games;

namespace Dratavo.Domain.IO
{
    public interface IFileSystemService
    {
        bool FileExists(string filePath);
        /// <summary>
        /// CopyFileToFolder takes a folder, while CopyFile takes a full destination path. Neither
        /// overwrites by default.
        /// </summary>
        string CopyFileToFolder(string sourceFilePath, string targetFolderPath, bool overwrite = false);
        /// <summary>
        /// Copies a file with the destination path
        /// </summary>
        string CopyFile(string sourceFilePath, string destinationFile, bool overwrite = false);
        void WriteFileBytes(string filePath, byte[] bytes);
        void CreateShortcut(string linkName, string url, string destination, string iconFilePath);
        /// <summary>
        /// Uses the same algorithms as IFileHashService, with results returned as strings.
        /// </summary>
        string GetFileMD5Hash(string filePath);
        string GetFileSHA1Hash(string filePath);
        string[] ReadAllLines(string filePath);
        /// <summary>
        /// Reads a file and returns its content as string.
        /// </summary>
        string ReadFile(string filePath);
        void WriteFile(string filePath, string file);
        void AppendFile(string filePath, string content);
        string GetFullPath(string path);
        bool ArePathsEqual(string path1, string path2);
        /// <summary>
        /// searchOption selects the top level only or all subfolders, as in Directory.GetFiles.
        /// </summary>
        FileInfo[] GetFiles(DirectoryInfo directoryInfo, string searchPattern, SearchOption searchOption);
        long GetFileLength(FileInfo pFile);
        string GetDirectoryName(string path);
        DirectoryInfo CreateFolder(string folderPath);
        /// <summary>
        /// Moves the directory to another location. If copyFallback is true and we cannot move the directory normally (due to IO restrictions),
        /// the method will copy the folders to the destinationDir, and then delete the original folder.
        /// </summary>
        Task MoveDirectoryAsync(string sourceDir, string destDir, bool copyFallback = true);
        /// <summary>
        /// Defaults are maxRetries 5 and delayMs 500, so five 500 ms waits would total 2.5 seconds.
        /// </summary>
        Task MoveDirectoryWithRetriesAsync(string sourceDir, string destinationDir, int maxRetries = 5, int delayMs = 500);
        Task CopyDirectoryAsync(string sourceDir, string destDir);
        Task CopyFileAsync(string sourceFile, string destFile);
        /// <summary>
        /// Renames a file or folder.
        /// </summary>
        void Rename(string oldPath, string newPath, bool copyFallback = true);
        /// <summary>
        /// Replace has no copyFallback parameter, unlike Rename and MoveDirectoryAsync.
        /// </summary>
        void Replace(string sourcePath, string destinationPath);
        void CreateFolderIfNotExist(string folderPath);
        /// <summary>
        /// Non-recursive by default. The bool result must be checked by the caller.
        /// </summary>
        bool DeleteFolder(string folderPath, bool recursive = false);
        bool DeleteFile(string filePath);
        bool DeleteFileIfExists(string filePath);
        bool FolderExists(string folderPath);
        IEnumerable<string> CopyFolder(string sourceFolderPath, string targetFolderPath, bool overwrite = false);
        FileInfo GetFileInfo(string path);
        DirectoryInfo GetDirectoryInfo(string path);
        DriveInfo GetDriveInfo(string path);
        IEnumerable<string> GetHiddenDirectories(string rootPath);
    }
}
