/*
 * Detects single-file packages in a section folder and fingerprints each one, keeping the results
 * cached on the game instance. DetectAddons first drops cached scans that failed or whose file is
 * gone. It then walks the folder's top-level files and calls ScanFile only for a file with no
 * cached result, or with one that ScanIsExpired rejects. ScanFile records the file size, a hash of
 * the write time and a normalized MurmurHash2 content hash, and it maps each kind of exception to
 * a ScanResultStatus instead of throwing. Subclasses supply PackageType, which ScanFile compares
 * with the section's type unless EnforcePackageType is overridden to return false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Text;
using Dratavo.Domain.Games;
using Dratavo.Domain.Projects;
using Dratavo.Logging;
using Dratavo.Radium.Addons.Enumerations;
using Dratavo.Hashing;

namespace Dratavo.Radium.Addons.PackageFormats
{
    public abstract class BaseScanner : IPackageFormat
    {
        #region Static Members

        private static readonly LogCategory Logger = new LogCategory("FingerprintManager");

        #endregion

        #region Properties

        public abstract GameSectionPackageMapPackageType PackageType { get; }

        #endregion

        /// <summary>
        /// When true, which is the default, ScanFile returns null for a section whose package type
        /// differs from PackageType, so DetectAddons stores nothing for that section's files.
        /// </summary>
        public virtual bool EnforcePackageType { get { return true; } }

        /// <summary>
        /// A scanner only detects and fingerprints mods; installs go through the install tasks.
        /// </summary>
        public virtual void Install() { throw new NotSupportedException(); }

        /// <summary>
        /// Like Install, the base version throws NotSupportedException; a subclass has to override
        /// it to remove anything.
        /// </summary>
        public virtual void Uninstall(IGameInstance gameInstance, IModInstance installedAddon) { throw new NotSupportedException(); }

        public virtual void DetectAddons(IGameInstance gameInstance, CategorySection section, bool hashEmptyFiles)
        {
            // Scan the folder
            var sectionFolder = section.Directory;
            // A missing folder is logged and ends detection without touching any cached scans.
            if (!Directory.Exists(sectionFolder.FullName))
            {
                Logger.Warn("Game instance " + (gameInstance?.Name) + " folder " + sectionFolder?.FullName + " does not exist. Unable to detect mods in that folder");
                return;
            }

            //  clear out any cached files that represent deleted/renamed files
            try
            {
                // A cached scan for this section is dropped when it did not succeed or its file no
                // longer exists under the folder, so failed scans get retried and deleted or
                // renamed files stop being reported; scans for other sections are left alone.
                gameInstance.RemoveInvalidScans(p => 
                    (p.SectionID == section.Id) &&
                    ((p.Status != ScanResultStatus.Success) ||
                        !File.Exists(Path.Combine(sectionFolder.FullName, p.Foldername))));
            }
            catch (Exception e)
            {
                // If the pruning itself throws, every cached scan on the instance is cleared,
                // which makes the loop below rescan each file in this folder.
                gameInstance.ClearScanResults();
                Logger.Warn(e, "Scanning Exception! Unable to remove stale cached scans");
            }

            // Loop all files in the folder and scan if we haven't done so
            foreach (FileInfo folder in sectionFolder.EnumerateFiles("*.*", SearchOption.TopDirectoryOnly))
            {
                // Cached results are looked up by file name alone, not by full path.
                var scanResult = gameInstance.GetScanResult(folder.Name);
                bool needsScan = false;
                // Check if package hash stored in local DB exists, if not, re-scan
                if (scanResult == null)
                {
                    needsScan = true;
                }
                else if (this.ScanIsExpired(gameInstance.Game, scanResult, folder))
                {
                    // The stale result is removed before rescanning, so if ScanFile then returns
                    // null the file is left with no cached entry.
                    gameInstance.RemoveScanResult(folder.Name);
                    needsScan = true;
                }

                // Scan if the hash is not found
                if (needsScan)
                {
                    scanResult = this.ScanFile(folder, section);
                    // Null only comes back when the section's package type is rejected; results
                    // with a non-success status are still cached, and the next DetectAddons call
                    // prunes them before scanning again.
                    if (scanResult != null)
                    {
                        gameInstance.AddScanResult(scanResult);
                    }
                }
            }
        }

        public virtual ScanResult ScanFile(FileInfo pFile, CategorySection section)
        {
            if (EnforcePackageType && section.PackageType != PackageType)
            {
                return null;
            }

            var result = new ScanResult(pFile);
            result.SectionID = section.Id;
            // Section data is filled in before the null check, so even a null file yields a result
            // tied to its section.
            result.SectionPath = section.Directory?.FullName;

            if (pFile == null)
            {
                result.Status = ScanResultStatus.DirectoryNotFound;
                return result;
            }

            if (!pFile.Exists)
            {
                result.Status = ScanResultStatus.DirectoryNotFound;
                return result;
            }

            try
            {
                // Each package is a single file, so the count is fixed at 1.
                result.FileCount = 1;
                result.FileSize = pFile.Length;
                result.FileDateHash = GetFileDateHash(pFile);
            }
            catch (SecurityException e)
            {
                Logger.Warn(e, "Scan Folder Security Exception");
                result.Status = ScanResultStatus.SecurityException;
                return result;
            }
            catch (UnauthorizedAccessException e)
            {
                Logger.Warn(e, "Scan Folder Unauthorized Access Exception");
                result.Status = ScanResultStatus.SecurityException;
                return result;
            }
            catch (DirectoryNotFoundException e)
            {
                Logger.Warn(e, "Directory Not Found Exception");
                result.Status = ScanResultStatus.DirectoryNotFound;
                return result;
            }
            catch (IOException e)
            {
                // An IOException gets the SecurityException status, the same as access failures;
                // only DirectoryNotFoundException maps to DirectoryNotFound.
                Logger.Warn(e, "IO Exception");
                result.Status = ScanResultStatus.SecurityException;
                return result;
            }
            catch (Exception e)
            {
                Logger.Error(e, "GetFileSystemInfos Unknown Exception");
                result.Status = ScanResultStatus.UnknownException;
                return result;
            }

            // Calc entire hash of file
            long uniqueHash = 0;

            var fingerprintList = new List<Int64>();
            long fingerprint = 0;
            try
            {
                // The file is checked again right before hashing, because it can disappear between
                // the size read above and this point.
                if (!File.Exists(pFile.FullName))
                {
                    Logger.Warn("Single File Package does not exist");
                    result.Status = ScanResultStatus.DirectoryNotFound;
                    return result;
                }

                // The whole file is read for the hash; any failure here returns a result with a
                // non-success status and no fingerprint.
                fingerprint = MurmurHash2.ComputeNormalizedFileHash(pFile.FullName);
            }
            catch (SecurityException e)
            {
                Logger.Warn(e, "Get File Fingerprint Security Exception");
                result.Status = ScanResultStatus.SecurityException;
                return result;
            }
            catch (UnauthorizedAccessException e)
            {
                Logger.Warn(e, "Get File Fingerprint Unauthorized Access Exception");
                result.Status = ScanResultStatus.SecurityException;
                return result;
            }
            catch (IOException e)
            {
                Logger.Warn(e, "Get File Fingerprint IO Exception");
                result.Status = ScanResultStatus.SecurityException;
                return result;
            }
            catch (Exception e)
            {
                Logger.Error(e, "Get File Fingerprint Exception");
                result.Status = ScanResultStatus.UnknownException;
                return result;
            }

            // With a single file the list holds one entry, and the package fingerprint equals that
            // file's hash.
            fingerprintList.Add(fingerprint);
            uniqueHash = fingerprint;

            result.IndividualFingerprints = fingerprintList;

            string uniqueHashString = uniqueHash.ToString();
            byte[] hashBytes = Encoding.ASCII.GetBytes(uniqueHashString);
            result.Fingerprint = uniqueHash;
            
            result.Status = ScanResultStatus.Success;

            return result;
        }

        /// <summary>
        /// Hashes the decimal string of the file's UTC last-write ticks, so any change to the write
        /// time gives a different value; a zero-length file, or any exception, yields 0.
        /// </summary>
        protected Int64 GetFileDateHash(FileInfo file)
        {
            try
            {
                if (file.Length == 0)
                {
                    return 0;
                }

                return MurmurHash2.ComputeHash(Encoding.ASCII.GetBytes(file.LastWriteTimeUtc.Ticks.ToString()), false);
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "GetFileDateHash Exception! Details");
                return 0;
            }
        }

        /// <summary>
        /// A cached scan is stale when the file was created or written after the scan's Timestamp,
        /// when its write time differs from the recorded one, when the game was modified after the
        /// scan, or when its size changed; for example, a file scanned at 100 bytes that is now 120
        /// bytes is rescanned even if its times match.
        /// </summary>
        protected bool ScanIsExpired(Game game, ScanResult scanResult, FileInfo fileInfo)
        {
            if (fileInfo.CreationTimeUtc > scanResult.Timestamp ||
                fileInfo.LastWriteTimeUtc > scanResult.Timestamp ||
                (fileInfo.LastWriteTimeUtc != scanResult.LastWriteTimeUtc) ||
                (game.DateModified > scanResult.Timestamp) ||
                (fileInfo.Length != scanResult.FileSize))
            {
                return true;
            }
            return false;
        }
    }
}
