/*
 * Keeps a per-game-instance record of hashed add-on settings files and uploads them as a zip
 * backup when their combined hash changes. BackupAsync resolves the root folder and calls
 * GetFingerprint, which refreshes the scan cache and derives one hash. Only when that hash differs
 * from the stored or server value does it call SaveBackupFileAsync. The scan cache and confirmed
 * fingerprint are serialized to JSON, while the game instance and synced instance are looked up
 * lazily from their IDs.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Dratavo.Common;
using Dratavo.Common.Extensions;
using Dratavo.Common.IO;
using Dratavo.Compression.Zip;
using Dratavo.Domain;
using Dratavo.Domain.ModSync;
using Dratavo.Extensions;
using Dratavo.Hashing;
using Dratavo.Logging;
using Dratavo.Radium.Core;
using Newtonsoft.Json;

namespace Dratavo.Radium.AddonSync
{
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    [Obfuscation(Exclude = true)]
    public class AddOnSettingsProfile
    {

        /// <summary>
        /// Per-file scans reused between runs so unchanged files are not rehashed; GetFingerprint
        /// replaces the whole array each pass.
        /// </summary>
        [JsonProperty("cachedScans")]
        private AddOnSettingsScan[] _cachedScans;

        /// <summary>
        /// Fingerprint last confirmed by the server after an upload; zero until the first
        /// successful backup.
        /// </summary>
        [JsonProperty("currentFingerprint")]
        private long _currentFingerprint;

        [JsonProperty("gameInstanceID")]
        private Guid _gameInstanceID;

        [JsonProperty("syncProfileID")]
        private int _syncProfileID;

        /// <summary>
        /// Resolved on first access from _gameInstanceID and kept out of serialization, as is
        /// _syncedGameInstance.
        /// </summary>
        [NonSerialized]
        private IGameInstance _gameInstance;

        [NonSerialized]
        private SyncedGameInstance _syncedGameInstance;

        public AddOnSettingsProfile()
        {
            _cachedScans = new AddOnSettingsScan[] { };
            _currentFingerprint = 0;
        }

        public AddOnSettingsProfile(Guid gameInstanceGuid, int syncProfileID)
            : this()
        {
            _gameInstanceID = gameInstanceGuid;
            _syncProfileID = syncProfileID;
        }

        /// <summary>
        /// Paths if the AddOn itself is stored in these files
        /// </summary>
        private AddOnSettingsScan[] CachedScans
        {
            get
            {
                // Guards against a null field, for example when the JSON holds a null array, so
                // callers can enumerate without checks.
                if (_cachedScans == null)
                    _cachedScans = new AddOnSettingsScan[] { };
                return _cachedScans;
            }
            set => _cachedScans = value;
        }

        public IGameInstance GameInstance
        {
            get
            {
                if (_gameInstance == null)
                {
                    _gameInstance = BadServiceLocator.Instance.GameInstanceRepository.Get(_gameInstanceID);
                }
                return _gameInstance;
            }
        }

        public SyncedGameInstance SyncedGameInstance
        {
            get
            {
                if (_syncedGameInstance == null)
                {
                    // Cached for the object's lifetime; a later server refresh does not replace
                    // this reference.
                    _syncedGameInstance = SyncManager.Instance.GetSyncedGameInstance(_syncProfileID);
                }
                return _syncedGameInstance;
            }
        }

        public int SyncProfileID
        {
            get => _syncProfileID;
            set => _syncProfileID = value;
        }

        /// <summary>
        /// Base folder against which scan relative paths are resolved and zip entry names are
        /// formed.
        /// </summary>
        public DirectoryInfo RootFolder
        {
            get
            {
                if (GameInstance.Game.AddonSettingsStartingFolder == null)
                {
                    return new DirectoryInfo(GameInstance.InstallPath);
                }

                // A starting folder with placeholders is treated as a full path: each segment
                // beginning with % is swapped for the folder FileUtility resolves, then the parts
                // are rejoined and normalized without the install path.
                if (GameInstance.Game.AddonSettingsStartingFolder.Contains("%"))
                {
                    var splitStartingFolder = GameInstance.Game.AddonSettingsStartingFolder.Split(Path.DirectorySeparatorChar);
                    for (int i = 0; i < splitStartingFolder.Length; i++)
                    {
                        if (splitStartingFolder[i].StartsWith("%"))
                        {
                            splitStartingFolder[i] = FileUtility.GetEnvironmentFolderPath(splitStartingFolder[i]);
                        }
                    }
                    return new DirectoryInfo(Path.GetFullPath(string.Join(Path.DirectorySeparatorChar.ToString(), splitStartingFolder)));
                }

                // Otherwise the folder is relative to the install path, e.g. install path C:\Game
                // and starting folder Settings give C:\Game\Settings.
                return new DirectoryInfo(Path.Combine(GameInstance.InstallPath, GameInstance.Game.AddonSettingsStartingFolder));
            }
        }

        public async Task<SaveUserBackupStatus> BackupAsync()
        {
            if (!RootFolder.Exists)
            {
                Logger.Info("AddonSettingsBackup: NoMatchingFiles - No root folder.");
                return SaveUserBackupStatus.NoMatchingFiles;
            }

            // Must run before the cache length check, because GetFingerprint rebuilds CachedScans
            // from the files currently found.
            var fingerprint = GetFingerprint();

            if (CachedScans.Length == 0)
            {
                Logger.Info("AddonSettingsBackup: NoMatchingFiles - No cached scans");
                return SaveUserBackupStatus.NoMatchingFiles;
            }

            // The upload is skipped only when the hash matches both the locally confirmed value
            // and the server's last backup; a mismatch with either one uploads again.
            if (fingerprint == _currentFingerprint && fingerprint == SyncedGameInstance.LastBackupFingerprint)
            {
                Logger.Info("AddonSettingsBackup: NoChangeDetected.");
                return SaveUserBackupStatus.NoChangeDetected;
            }

            return await SaveBackupFileAsync(fingerprint);
        }

        private long GetFingerprint()
        {
            try
            {
                // Drops cached entries whose files are gone; any exception while probing leaves
                // the cache as it was.
                CachedScans = CachedScans.Where(p => p.GetFullPath(RootFolder).Exists).ToArray();
            }
            catch
            { }

            // Files are enumerated from the install path but keyed by their path relative to
            // RootFolder.
            var allSettingsFiles = GameInstance.Game.GetAllSettingsFiles(GameInstance.InstallPath, false).ToArray();
            AddOnSettingsScan scan = null;
            var scans = new System.Collections.Generic.List<AddOnSettingsScan>();

            foreach (var file in allSettingsFiles)
            {
                var relPath = file.GetRelativePath(RootFolder);
                // Paths match ignoring case; an absent or expired entry is rehashed, while the
                // rest keep their stored hash.
                scan = CachedScans.FirstOrDefault(p => string.Equals(p.RelativePath, relPath, StringComparison.InvariantCultureIgnoreCase));
                if (scan == null || scan.IsExpired(RootFolder))
                {
                    scan = ScanFile(file);
                }

                scans.Add(scan);
            }

            // Only files seen in this pass survive, so deleted files leave the cache.
            CachedScans = scans.ToArray();

            // Generate game instance fingerprint
            var scanHashes = CachedScans.Select(n => n.Fingerprint).ToList();
            // Sorting makes the result independent of enumeration order: hashes 42 and 7
            // concatenate as "742" either way before being hashed.
            scanHashes.Sort();
            var hashBuilder = string.Empty;
            foreach (var hash in scanHashes)
            {
                hashBuilder += hash.ToString();
            }

            return MurmurHash2.ComputeHash(Encoding.ASCII.GetBytes(hashBuilder), false);
        }

        private async Task<SaveUserBackupStatus> SaveBackupFileAsync(long fingerprint)
        {
            // The archive goes to a uniquely numbered temp file, with each entry named by the
            // file's path relative to RootFolder.
            var backupZip = Path.Combine(Common.IO.Utility.TempPath, Common.IO.Utility.UniqueNumber + ".zip");
            ZipUtils.ZipFiles(backupZip, CachedScans.Select(scan => new ZipItem(scan.RelativePath, scan.GetFullPath(RootFolder).FullName)));
            try
            {
                using (var fileStream = File.OpenRead(backupZip))
                using (var memStream = new MemoryStream())
                {
                    // The whole archive is buffered so it can be sent as a byte array.
                    fileStream.CopyTo(memStream);
                    fileStream.Close();

                    var syncProfileID = _syncProfileID;
                    var result = await BadServiceLocator.Instance.AddonServiceClient.SaveUserBackupAsync(syncProfileID, fingerprint, 0, 0, memStream.ToArray());
                    if (!result.Success)
                    {
                        // A server-reported failure returns without touching the stored
                        // fingerprint, so the next BackupAsync tries again.
                        return SaveUserBackupStatus.Failure;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Info(ex, "AddonSettingsBackup: Failed - Save Backup File Exception!");
                // Exceptions from reading or uploading are logged and mapped to UnknownException.
                return SaveUserBackupStatus.UnknownException;
            }

            //refresh profile from server
            await SyncManager.Instance.UpdateCacheAsync(true);
            // The refreshed server record must echo the uploaded fingerprint before the upload
            // counts as done.
            var currentProfile = SyncManager.Instance.GetSyncedGameInstance(_syncProfileID);
            if (currentProfile.LastBackupFingerprint != fingerprint)
            {
                Logger.Info("AddonSettingsBackup: Failed - Fingerprint did not match.");
                return SaveUserBackupStatus.FingerprintMismatch;
            }
            //update stored fingerprint
            _currentFingerprint = fingerprint;

            // Update Memory Copy
            SyncedGameInstance.LastBackupDate = DateTime.UtcNow;
            // The cached synced instance is updated locally so the next BackupAsync sees the new
            // fingerprint without another server refresh.
            SyncedGameInstance.LastBackupFingerprint = fingerprint;
            SyncedGameInstance.LastBackupScreenWidth = 0;
            SyncedGameInstance.LastBackupScreenHeight = 0;

            return SaveUserBackupStatus.Success;
        }

        private AddOnSettingsScan ScanFile(FileInfo file)
        {
            // Hashes the file contents; the scan's timestamp is taken afterwards, in the
            // constructor.
            var fileHash = MurmurHash2.ComputeFileHash(file.FullName, false);

            return new AddOnSettingsScan(file.GetRelativePath(RootFolder), fileHash);
        }
    }
}
