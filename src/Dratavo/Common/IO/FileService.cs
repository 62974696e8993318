/*
 * Wraps System.IO file and folder operations as instance methods of IFileService, with no state
 * kept between calls. Most methods hand a path or FileInfo straight to the matching File,
 * Directory, Path or FileInfo call. CopyFolder, CopyFile, DeleteFile and DeleteFolder add
 * existence checks and folder creation around the copy or delete. ArePathsEqual builds on
 * GetFullPath, so both paths resolve against the process's current directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace Dratavo.Common.IO
{
    public class FileService : IFileService
    {
        public bool FileExists(string filePath)
        {
            return File.Exists(filePath);
        }

        public IEnumerable<string> CopyFolder(string sourceFolderPath, string targetFolderPath, bool overwrite = false)
        {
            // The source folder is not checked, so a missing source fails in GetFiles before
            // anything is created.
            DirectoryInfo source = new DirectoryInfo(sourceFolderPath);
            DirectoryInfo target = new DirectoryInfo(targetFolderPath);
            FileInfo[] fileSystemInfos = source.GetFiles("*", SearchOption.AllDirectories);
            // An empty source, including one with only empty subfolders, returns at once and
            // leaves the target uncreated.
            if (fileSystemInfos.Length == 0)
            {
                return Enumerable.Empty<string>();
            }

            if (!target.Exists)
            {
                target.Create();
            }

            List<string> copiedFiles = new List<string>();
            foreach (FileInfo file in fileSystemInfos)
            {
                // Strips the source prefix to get the relative path, e.g. source C:\src and file
                // C:\src\a\b.txt give \a\b.txt, then a\b.txt, which lands at target\a\b.txt.
                string sourcePath = file.FullName.Substring(source.FullName.Length);
                if (sourcePath.StartsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    sourcePath = sourcePath.Substring(1);
                }

                string targetFilePath = Path.Combine(target.FullName, sourcePath);
                var parentDirectoryPath = Path.GetDirectoryName(targetFilePath);
                // Runs before the dot check, so a subfolder whose only files are hidden still
                // appears empty in the target.
                if (!Directory.Exists(parentDirectoryPath))
                {
                    Directory.CreateDirectory(parentDirectoryPath);
                }

                FileInfo fileInfo = new FileInfo(targetFilePath);
                // Files whose name starts with a dot, such as .gitignore, are skipped.
                if (fileInfo.Name != null && !fileInfo.Name.StartsWith("."))
                {
                    file.CopyTo(targetFilePath, overwrite);
                    // Only the bare file name is recorded, so equal names from two subfolders
                    // appear twice in the result.
                    copiedFiles.Add(file.Name);
                }
            }

            return copiedFiles;
        }

        public string CopyFile(string sourceFilePath, string targetFolderPath, bool overwrite = false)
        {
            FileInfo source = new FileInfo(sourceFilePath);
            if (!source.Exists)
            {
                // Checked before the target folder is created, so a missing source leaves the
                // target untouched.
                throw new FileNotFoundException(sourceFilePath);
            }

            DirectoryInfo target = new DirectoryInfo(targetFolderPath);
            if (!target.Exists)
            {
                target.Create();
            }

            string targetFile = Path.Combine(target.FullName, source.Name);
            // With overwrite false, an existing file of the same name makes CopyTo throw.
            source.CopyTo(targetFile, overwrite);
            // Returns the name only; the copy's full path is the target folder's full path joined
            // with this name.
            return source.Name;
        }

        public bool DeleteFile(string filePath)
        {
            FileInfo source = new FileInfo(filePath);
            if (!source.Exists)
            {
                // A missing file is reported as false rather than an exception.
                return false;
            }

            source.Delete();
            return true;
        }

        public bool FolderExists(string folderPath)
        {
            return Directory.Exists(folderPath);
        }

        public bool DeleteFolder(string folderPath, bool recursive = false)
        {
            DirectoryInfo directory = new DirectoryInfo(folderPath);
            if (!directory.Exists)
            {
                return false;
            }

            // A non-recursive delete of a non-empty folder throws instead of returning false.
            directory.Delete(recursive);
            return true;
        }

        //
        // Summary:
        //     Get the Content Addressable Hash of a given file using the MD5 encoding
        //
        // Returns:
        //     A 32 character string encoding of the md5 hash of the file at the given path.
        public string GetFileMD5Hash(string filePath)
        {
            using (MD5 md5 = MD5.Create())
            using (FileStream file = File.OpenRead(filePath))
            {
                // BitConverter yields dash-separated uppercase hex pairs such as 9E-10-7D;
                // removing dashes and lowercasing gives 9e107d.
                return BitConverter.ToString(md5.ComputeHash(file)).Replace("-", "").ToLowerInvariant();
            }
        }

        public string[] ReadAllLines(string filePath)
        {
            return File.ReadAllLines(filePath);
        }

        public string GetFullPath(string path)
        {
            return Path.GetFullPath(path);
        }

        public bool ArePathsEqual(string path1, string path2)
        {
            // Covers both paths being null, which counts as equal.
            if (path1 == path2)
            {
                return true;
            }

            if (path1 == null || path2 == null)
            {
                return false;
            }

            // Comparison is ordinal and case-sensitive after resolving, so a\..\b equals b, but B
            // does not equal b.
            return GetFullPath(path1) == GetFullPath(path2);
        }

        public string GetDirectoryName(string path)
        {
            return Path.GetDirectoryName(path);
        }

        public FileInfo[] GetFiles(DirectoryInfo directoryInfo, string searchPattern, SearchOption searchOption)
        {
            return directoryInfo.GetFiles(searchPattern, searchOption);
        }

        public long GetFileLength(FileInfo pFile)
        {
            return pFile.Length;
        }

        public DirectoryInfo CreateFolder(string folderPath)
        {
            return Directory.CreateDirectory(folderPath);
        }
    }
}
