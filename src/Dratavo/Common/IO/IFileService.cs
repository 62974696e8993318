/*
 * Declares the file, folder and path operations that FileService implements over System.IO.
 * Callers take this interface rather than calling File, Directory and Path directly.
 */
using System.Collections.Generic;
using System.IO;

namespace Dratavo.Common.IO
{
    public interface IFileService
    {
        bool FileExists(string filePath);
        /// <summary>
        /// In FileService, returns copied file names without folders, skips dot-prefixed names, and
        /// returns empty without creating the target when the source has no files.
        /// </summary>
        IEnumerable<string> CopyFolder(string sourceFolderPath, string targetFolderPath, bool overwrite = false);
        string CopyFile(string sourceFilePath, string targetFolderPath, bool overwrite = false);
        bool DeleteFile(string filePath);
        bool FolderExists(string folderPath);
        DirectoryInfo CreateFolder(string folderPath);
        bool DeleteFolder(string folderPath, bool recursive = false);
        string GetFileMD5Hash(string filePath);
        string[] ReadAllLines(string filePath);
        string GetFullPath(string path);
        bool ArePathsEqual(string path1, string path2);
        string GetDirectoryName(string path);
        FileInfo[] GetFiles(DirectoryInfo directoryInfo, string searchPattern, SearchOption searchOption);
        long GetFileLength(FileInfo pFile);
    }
}
