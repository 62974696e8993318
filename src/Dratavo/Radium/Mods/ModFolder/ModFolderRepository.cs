/*
 * Keeps an in-memory index of installed mod file records, keyed by file name and loaded from the
 * records file in the mod folder when the repository is built. The enqueue methods only store
 * closures. The copy, unzip, delete and hashing work, along with the index updates, happens when
 * SavePendingOperations runs them, and the whole index is then written back. Get and the
 * constructor read the file under the shared static lock, while IsHashVerified checks a file on
 * disk against a stored MD5 string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Dratavo.Common.Extensions;
using Dratavo.Common.Threading;
using Dratavo.Compression.Zip;
using Dratavo.Domain.IO;
using Dratavo.Domain.Projects.Files;
using Dratavo.Logging;
using Dratavo.Radium.Extensions;
using Dratavo.Radium.Utilities;

namespace Dratavo.Radium.Mods.ModFolder
{
    /// <summary>
    /// Tracks mod files copied into one mod folder. Changes are queued and applied in order by
    /// SavePendingOperations, then written to CFModFileRecords.json. One record is kept per file.
    /// </summary>
    internal class ModFolderRepository : IModFolderRepository
    {
        /// <summary>
        /// Static, so every repository instance shares one lock around loading and saving records
        /// files, including instances for different folders.
        /// </summary>
        protected static readonly SmartLock _fileLock = new SmartLock("ModFileRecordsLock");

        private const string kModFileRecordsFileName = "CFModFileRecords.json";

        private readonly List<Action> _actions;
        private readonly string _modFolderPath;
        private readonly ILogger _logger;
        private readonly IFileSystemService _fileSystemService;
        /// <summary>
        /// Builds the JSON store for a records path; it is called anew for each load and each save.
        /// </summary>
        private readonly Func<string, Common.IO.IJsonFile<InstalledModFileRecord>> _jsonFileFactory;
        /// <summary>
        /// Keyed by FileName; this is what SaveToDisk writes, not what Get reads.
        /// </summary>
        private readonly Dictionary<string, InstalledModFileRecord> _modFileIndex;

        public ModFolderRepository(string modFolderPath, ILogger logger, IFileSystemService fileService, Func<string, Common.IO.IJsonFile<InstalledModFileRecord>> jsonFileFactory)
        {
            _fileSystemService = fileService;
            _jsonFileFactory = jsonFileFactory;
            _modFolderPath = modFolderPath;
            _logger = logger;
            _actions = new List<Action>();

            // ToDictionary throws if the file holds two records with the same FileName.
            _modFileIndex = SafeLoadFromDisk().ToDictionary(x => x.FileName);
        }

        /// <summary>
        /// Reads the records file again instead of the in-memory index, so queued changes, or
        /// changes run but not yet saved, stay invisible until SavePendingOperations has saved
        /// them.
        /// </summary>
        public IEnumerable<InstalledModFile> Get()
        {
            return SafeLoadFromDisk()
                .Select(x => new InstalledModFile(x.ModId, x.FileId, x.FileName, x.Hash));
        }

        public void EnqueueAddOrUpdate(string sourceFilePath, int modId, int fileId, bool shouldUnzipModFile)
        {
            // Nothing is copied here; the closure captures the arguments and runs later, in queue
            // order, inside SavePendingOperations.
            _actions.Add(() =>
            {
                if (shouldUnzipModFile)
                {
                    // Every file taken from the archive is recorded under the same modId, each
                    // with its own record.
                    var tempFolder = Unzip(sourceFilePath);
                    // Each returned path becomes a record key and is hashed after being combined
                    // with the mod folder path.
                    var filesCopied = _fileSystemService.CopyFolder(tempFolder, _modFolderPath, true);
                    _fileSystemService.DeleteFolder(tempFolder, true);

                    foreach (var filePath in filesCopied)
                    {
                        AddToGameModRecords(CreateInstalledModRecord(modId, fileId, filePath));
                    }
                }
                else
                {
                    var destinationFilePath = _fileSystemService.CopyFileToFolder(sourceFilePath, _modFolderPath, true);
                    AddToGameModRecords(CreateInstalledModRecord(modId, fileId, destinationFilePath));
                }
            });

        }

        public void EnqueueDelete(InstalledModFile installedModFile)
        {
            _actions.Add(() =>
            {
                _fileSystemService.DeleteFile(Path.Combine(_modFolderPath, installedModFile.FileName));
                // The stored hash is passed so that CreateInstalledModRecord does not try to hash
                // the file deleted just above; only FileName matters for the removal.
                var installedModFileRecord = CreateInstalledModRecord(installedModFile.ModId, installedModFile.FileId, installedModFile.FileName, installedModFile.Hash);
                RemoveFromGameModRecords(installedModFileRecord);
            });
        }

        public bool IsHashVerified(InstalledModFile installedModFile)
        {
            string filePath = Path.Combine(_modFolderPath, installedModFile.FileName);
            if (!_fileSystemService.FileExists(filePath))
            {
                return false;
            }
            else
            {
                // Plain string equality, so the stored hash must match the service's MD5 string
                // exactly, letter case included.
                string hash = _fileSystemService.GetFileMD5Hash(filePath);
                return hash == installedModFile.Hash;
            }
        }

        /// <summary>
        /// Queued actions are cleared once run, so calling this again runs only newly queued ones.
        /// </summary>
        public void SavePendingOperations()
        {
            // If an action throws, the loop stops before Clear and SaveToDisk. Every action then
            // stays queued, including ones already run, and their index changes stay in memory
            // unsaved.
            foreach (var action in _actions)
            {
                action();
            }

            _actions.Clear();
            SaveToDisk();
        }

        /// <summary>
        /// With no hash given, the MD5 of the file under the mod folder is computed now, so the
        /// file must already have been copied there.
        /// </summary>
        private InstalledModFileRecord CreateInstalledModRecord(int modId, int fileId, string fileName, string hash = null)
        {
            return new InstalledModFileRecord
            {
                ModId = modId,
                FileId = fileId,
                FileName = fileName,
                Hash = hash ?? _fileSystemService.GetFileMD5Hash(Path.Combine(_modFolderPath, fileName))
            };
        }

        private string Unzip(string sourceFilePath)
        {
            // Each extraction gets a fresh folder under the temp path, named by UniqueNumber; the
            // caller deletes it after copying.
            string tempPath = Path.Combine(Common.IO.Utility.TempPath, Common.IO.Utility.UniqueNumber.ToString());
            try
            {
                Retry.Do(() => ZipUtils.ExtractZip(new FileInfo(sourceFilePath), new DirectoryInfo(tempPath), null), TimeSpan.FromSeconds(3.0), "ModFolderRepository -> ZipUtils.ExtractZip");
                return tempPath;
            }
            catch (AggregateException ex)
            {
                // Unwraps the AggregateException from Retry.Do so callers see the extraction error
                // itself.
                throw ex.InnerException;
            }
        }

        private void AddToGameModRecords(InstalledModFileRecord installedModFileRecord)
        {
            // Indexer assignment: adding a name that is already present replaces its record, which
            // keeps one record per file name.
            _modFileIndex[installedModFileRecord.FileName] = installedModFileRecord;
        }

        private void RemoveFromGameModRecords(InstalledModFileRecord installedModFileRecord)
        {
            // Removing a name that is not indexed does nothing.
            _modFileIndex.Remove(installedModFileRecord.FileName);
        }

#region Disk I/O

        private IEnumerable<InstalledModFileRecord> SafeLoadFromDisk()
        {
            using (_fileLock.Enter())
            {
                string kGameModFileRecordsPath = Path.Combine(_modFolderPath, kModFileRecordsFileName);
                var jsonFile = _jsonFileFactory(kGameModFileRecordsPath);
                try
                {
                    return jsonFile.Load();
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, $"Failed loading installed mod file records from {kGameModFileRecordsPath}");
                    // A failed load yields an empty set, so the constructor starts with an empty
                    // index and the next save writes only the records added after that.
                    return Enumerable.Empty<InstalledModFileRecord>();
                }
            }
        }

        private void SaveToDisk()
        {
            string kGameModFileRecordsPath = Path.Combine(_modFolderPath, kModFileRecordsFileName);
            using (_fileLock.Enter())
            {
                var jsonFile = _jsonFileFactory(kGameModFileRecordsPath);
                // Saves every indexed record, whether or not it changed in this batch.
                jsonFile.Save(_modFileIndex.Values);
            }
        }
#endregion
    }
}
