/*
 * Caches copies of project files under a FileCache folder in the app data path, at one .zip-named
 * path per project id and file id. Add first trims the whole cache toward a 1GB cap by deleting
 * the files with the oldest creation times. It then deletes that project's folder, so only the
 * newly added file remains for the project, and finally copies the file in. Exists and Get compute
 * the same path, and Get returns null when the file is not there.
 */
using Dratavo.Domain.IO;
using Dratavo.Logging;
using Dratavo.Radium;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Dratavo.TechService.Projects.Files
{
    internal class FileCacheRepository : IFileCacheRepository
    {
        private readonly string _cacheDirectory;
        private readonly ILogger _logger;
        private readonly IFileSystemService _fileSystemService;

        /// <summary>
        /// The product is computed in int arithmetic and equals 1,073,741,824, which still fits in
        /// an int. A 2GB constant written this way would overflow before the widening to long.
        /// </summary>
        private readonly long _maxCacheSize = 1 * 1024 * 1024 * 1024; // 1GB

        public FileCacheRepository(ILogger logger, IFileSystemService fileSystemService)
        {
            _cacheDirectory = Path.Combine(RadiumApp.DataPath, "FileCache");
            _logger = logger;
            _fileSystemService = fileSystemService;
        }

        public void Add(int projectId, int fileId, string filePath)
        {
            // Cleanup runs before the copy, so the new file is not counted and the cache can end
            // up above the cap by that file's size.
            Cleanup();
            CleanProjectCache(projectId);

            string cacheFilePath = GetCacheFilePath(projectId, fileId);
            // overwrite: true replaces any existing file at the same path.
            _fileSystemService.CopyFile(filePath, cacheFilePath, overwrite: true);
        }

        public bool Exists(int projectId, int fileId)
        {
            string cacheFilePath = GetCacheFilePath(projectId, fileId);
            return _fileSystemService.FileExists(cacheFilePath);
        }

        public string Get(int projectId, int fileId)
        {
            string cacheFilePath = GetCacheFilePath(projectId, fileId);
            if (!_fileSystemService.FileExists(cacheFilePath))
            {
                // A miss returns null rather than a path, so callers must check the result.
                return null;
            }

            return cacheFilePath;
        }

        public void Remove(int projectId, int fileId)
        {
            string cacheFilePath = GetCacheFilePath(projectId, fileId);
            
            _fileSystemService.DeleteFileIfExists(cacheFilePath);
        }

        private string GetCacheFilePath(int projectId, int fileId)
        {
            var projectPath = Path.Combine(_cacheDirectory, projectId.ToString(), fileId.ToString());
            // The file id becomes the file name, e.g. project 12 and file 345 map to
            // FileCache/12/345.zip.
            return Path.ChangeExtension(projectPath, "zip");
        }

        public void Cleanup()
        {
            var directoryInfo = new DirectoryInfo(_cacheDirectory);
            if (!directoryInfo.Exists)
            {
                return;
            }
            // Every file in every subfolder is counted, whatever its extension.
            var fileInfos = directoryInfo.GetFiles("*", SearchOption.AllDirectories);
            long totalCacheFileSize = 0;

            foreach (var fileInfo in fileInfos)
            {
                totalCacheFileSize += fileInfo.Length;
            }
            if (totalCacheFileSize <= _maxCacheSize)
            {
                return;
            }

            // Example: with 1.2GB in total and a 1GB cap, 0.2GB must go, so the oldest files are
            // taken until their sizes add up to at least that amount.
            long removalSize = totalCacheFileSize - _maxCacheSize;
            // Files are sorted by oldest creation time first, so the earliest-cached files are
            // removed first.
            var sortedFileInfos = fileInfos.OrderBy(fileInfo => fileInfo.CreationTime).ToArray();

            var filesToRemove = new List<FileInfo>();

            foreach (var fileInfo in sortedFileInfos)
            {
                filesToRemove.Add(fileInfo);
                removalSize -= fileInfo.Length;
                // The loop stops once the excess is covered, so the last file taken may push the
                // total well below the cap.
                if (removalSize <= 0)
                {
                    break;
                }
            }

            foreach (var fileInfo in filesToRemove)
            {
                try
                {
                    // A failed delete is only logged, so the cache can stay above the cap. Emptied
                    // project folders are left in place.
                    fileInfo.Delete();
                }
                catch
                {
                    _logger.Error("Failed deleting file from cache: " + fileInfo.FullName);
                }
                
            }
        }

        private void CleanProjectCache(int projectId)
        {
            string projectDirectoryPath = Path.Combine(_cacheDirectory, projectId.ToString());
            // Removes the project's whole cache folder, which is why Add leaves only the newly
            // copied file for that project.
            _fileSystemService.DeleteFolder(projectDirectoryPath, true);
        }
    }
}
