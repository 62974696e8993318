/*
 * Keeps a per-game XML manifest of backed-up files and the zip archives that hold their earlier
 * content. Each BackupFile entry is keyed by a path relative to GameAddonPath and lists
 * RestorePoints identified by a file fingerprint. Each fingerprint names one zip in the manifest's
 * folder, so entries with the same fingerprint share one archive. Callers decide with
 * ShouldBackup, ShouldRestore and ShouldDeleteLive by comparing live fingerprints, then call
 * CreateRestorePoint before overwriting and Restore or RemoveRestorePoint later, each of which
 * rewrites the manifest. ManifestPath and GameAddonPath are not serialized and must be set before
 * any of these calls.
 */
namespace Dratavo.Radium.InstallManagement.Cmod2
{
    #region Using Declarations
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using System.Xml.Serialization;

    using Dratavo.Radium.InstallManagement.Zip;
    using Dratavo.Common.Files;
    #endregion

    /// <summary>
    /// Root of the manifest XML; XmlSerializer needs the public parameterless constructor below.
    /// </summary>
    public class BackupManifest
    {
        #region public properties
        /// <summary>
        /// Not stored in the XML, so a loaded manifest has no path until the caller sets it;
        /// SaveManifest does nothing while it is null, and BackupFolder is derived from it.
        /// </summary>
        [XmlIgnore]
        public string ManifestPath { get; set; }

        /// <summary>
        /// Joined to every relative target by plain string concatenation, so this value and the
        /// target together must supply the separator between them.
        /// </summary>
        [XmlIgnore]
        public string GameAddonPath { get; set; }

        [XmlIgnore]
        public int GameId { get; set; }

        /// <summary>
        /// Each entry becomes a File element directly under the root, with no wrapping list
        /// element.
        /// </summary>
        [XmlElement("File")]
        public List<BackupFile> Files { get; set; }

        /// <summary>
        /// Folder holding the manifest and every fingerprint-named zip; null until ManifestPath is
        /// set.
        /// </summary>
        public string BackupFolder
        {
            get
            {
                if (this.ManifestPath == null)
                {
                    return null;
                }

                return Path.GetDirectoryName(this.ManifestPath);
            }
        }
        #endregion
        
        #region Constructor Methods

        public BackupManifest()
        {
            this.Files = new List<BackupFile>();
        }
        #endregion
        
        #region private methods
        /// <summary>
        /// Writes this manifest as indented UTF-8 XML into a new memory stream and leaves its
        /// position at the end; SaveManifest uses WriteTo, which copies the whole buffer whatever
        /// the position.
        /// </summary>
        public MemoryStream Serialize()
        {
            var result = new MemoryStream();

            var xmlser = new XmlSerializer(typeof(BackupManifest));

            var xmlDocStream = new XmlTextWriter(result, System.Text.Encoding.UTF8);
            xmlDocStream.Formatting = System.Xml.Formatting.Indented;

            xmlser.Serialize(xmlDocStream, this);

            return result;
        }

        /// <summary>
        /// Overwrites the manifest file with the current state; errors while creating or writing it
        /// are caught here and not passed to the caller.
        /// </summary>
        public void SaveManifest()
        {
            try
            {
                if (this.ManifestPath == null)
                {
                    return;
                }

                using (FileStream fileStream = File.Create(this.ManifestPath))
                {
                    this.Serialize().WriteTo(fileStream);

                    fileStream.Flush();
                    fileStream.Close();
                }
            }
            catch
            { }
        }

        /// <summary>
        /// True when the live file still matches the package's fingerprint; otherwise true only
        /// when its entry exists but holds no restore point, so a changed file with a backup, or
        /// with no entry at all, is kept.
        /// </summary>
        public bool ShouldDeleteLive(string target, long sourceFingerprint)
        {
            if (RestorePoint.GetFileFingerprint(this.GameAddonPath + target) == sourceFingerprint)
            {
                return true;
            }

            BackupFile tempFile = null;
            if (this.Files.Exists(b=>b.Name == target))
            {
                tempFile = this.Files.Find(b=>b.Name == target);
                if (tempFile == null) return true;
                return tempFile.LatestBackup == null;
            }

            return false;
        }

        /// <summary>
        /// True only when the live file still matches the package's fingerprint and a restore point
        /// exists to put back; a live file that no longer matches gives false.
        /// </summary>
        public bool ShouldRestore(string target, long sourceFingerprint)
        {
            if (RestorePoint.GetFileFingerprint(this.GameAddonPath + target) != sourceFingerprint)
            {
                return false;
            }

            BackupFile tempFile = null;
            if (this.Files.Exists(b => b.Name == target))
            {
                tempFile = this.Files.Find(b => b.Name == target);
                if (tempFile == null) return false;
                return tempFile.LatestBackup != null;
            }

            return false;
        }

        /// <summary>
        /// A backup is needed only when the target already exists and differs from the incoming
        /// source; equal fingerprints, or no file at the target, both give false.
        /// </summary>
        public bool ShouldBackup(string source, string target)
        {
            string fullTarget = this.GameAddonPath + target;

            if (!File.Exists(fullTarget))
            {
                return false;
            }

            long newFileFingerprint = RestorePoint.GetFileFingerprint(source);
            long targetFileFingerprint = RestorePoint.GetFileFingerprint(fullTarget);
            return (newFileFingerprint != targetFileFingerprint);
        }
        #endregion

        #region Path Manipulation

        /// <summary>
        /// Extracts the zip of the newest restore point into the location built from GameAddonPath
        /// and target, then drops that point; a missing entry, restore point or zip returns with
        /// the manifest unchanged, and any exception is swallowed.
        /// </summary>
        public void Restore(string target, long sourceFingerprint)
        {
            try
            {
                BackupFile tempFile = null;
                if (this.Files.Exists(b => b.Name == target))
                {
                    tempFile = this.Files.Find(b => b.Name == target);
                    if (tempFile == null) return;
                    if (tempFile.LatestBackup == null) return;
                }
                else
                {
                    return;
                }
                // Zips are named by fingerprint, so fingerprint 42 gives 42.zip inside
                // BackupFolder.
                FileInfo backupFile = new FileInfo(BackupFolder +
                    Path.DirectorySeparatorChar +
                    tempFile.LatestBackup.Fingerprint +
                    ".zip");
                if (!backupFile.Exists)
                {
                    return;
                }

                DirectoryInfo directoryToExtract = new DirectoryInfo(CmodUtils.GetCombinedPath(this.GameAddonPath, this.GameAddonPath, target));

                ZipUtils.ExtractZip(backupFile, directoryToExtract, null);
                // Reached only after extraction succeeds, because an exception from ExtractZip
                // jumps to the catch and keeps the restore point.
                RemoveRestorePoint(target, tempFile.LatestBackup.Fingerprint);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Removes every restore point of target with this fingerprint, drops the entry once it is
        /// empty, and deletes the zip only when no remaining entry refers to the fingerprint. If
        /// files A and B were both backed up with fingerprint 42, removing A's point keeps 42.zip
        /// for B. The manifest file is then deleted when no entries remain, otherwise rewritten.
        /// </summary>
        public void RemoveRestorePoint(string target, long sourceFingerprint)
        {
            BackupFile tempFile = null;
            if (this.Files.Exists(b => b.Name == target))
            {
                tempFile = this.Files.Find(b => b.Name == target);
                if (tempFile == null) return;
                if (tempFile.LatestBackup == null) return;
                if (tempFile.Backups.Exists(b => b.Fingerprint == sourceFingerprint))
                {
                    tempFile.Backups.RemoveAll(r => r.Fingerprint == sourceFingerprint);
                }
                if (tempFile.Backups.Count == 0)
                {
                    this.Files.Remove(tempFile);
                }
            }

            // Also runs when target had no entry, so a zip for this fingerprint that nothing
            // refers to is still removed.
            if (this.Files.Count(backupFile => backupFile.Backups.Exists(r => r.Fingerprint == sourceFingerprint)) == 0)
            {
                string sourceZip = this.BackupFolder + Path.DirectorySeparatorChar + sourceFingerprint + ".zip";
                if (File.Exists(sourceZip))
                {
                    File.Delete(sourceZip);
                }
            }
           
            if (this.Files.Count == 0)
	        {
                File.Delete(this.ManifestPath);
	        }
            else
            {
                this.SaveManifest();
            }
        }

        /// <summary>
        /// Adds a restore point for filePath, creating its entry if needed, with ID one above the
        /// entry's highest and the live file's fingerprint, zips the live content and saves. It has
        /// to run before the live file is overwritten, since both fingerprint and zip come from it.
        /// </summary>
        public void CreateRestorePoint(string filePath)
        {
            BackupFile tempFile = null;
            string relativePath = filePath;
            if (this.Files.Exists(b => b.Name == relativePath))
            {
                tempFile = this.Files.Find(b => b.Name == relativePath);
            }
            else
            {
                tempFile = new BackupFile();
                tempFile.Name = relativePath;

                this.Files.Add(tempFile);
            }

            RestorePoint restorePoint = new RestorePoint();

            restorePoint.ID = tempFile.NextID;

            // Taken before zipping so the archive name and the recorded restore point agree.
            long fingerPrint = RestorePoint.GetFileFingerprint(this.GameAddonPath + filePath);
             
            CreateRestoreFile(filePath, fingerPrint);
            restorePoint.Fingerprint = fingerPrint;

            tempFile.Backups.Add(restorePoint);

            this.SaveManifest();
        }

        /// <summary>
        /// An existing zip with the same fingerprint is reused rather than rewritten, since equal
        /// fingerprints are treated as equal content.
        /// </summary>
        private void CreateRestoreFile(string filePath, long fingerPrint)
        {
            DirectoryInfo directoryToCompress = new DirectoryInfo(this.GameAddonPath + filePath);

            FileInfo zipFile = new FileInfo(this.BackupFolder + Path.DirectorySeparatorChar + fingerPrint + ".zip");

            if (zipFile.Exists)
            {
                return;
            }

            ZipUtils.Zip(directoryToCompress, zipFile, null, null, null);
        }
        #endregion
    }

    /// <summary>
    /// One manifest entry: the relative path of a live file and the restore points taken for it.
    /// </summary>
    public class BackupFile
    {
        #region Constructor Methods

        public BackupFile()
        {
            this.Backups = new List<RestorePoint>();
        }
        #endregion

        #region public properties
        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlElement("RestorePoint")]
        public List<RestorePoint> Backups { get; set; }

        #region read only properties
        /// <summary>
        /// Highest existing ID plus one, or 0 when there are none; for IDs 0, 1 and 3 it gives 4.
        /// </summary>
        public int NextID
        {
            get 
            {
                if (this.LatestBackup == null)
                {
                    return 0;
                }

                return this.LatestBackup.ID + 1;
            }
        }

        /// <summary>
        /// Picked by highest ID rather than list position, so the answer holds after removals or
        /// when the XML lists points in any order.
        /// </summary>
        public RestorePoint LatestBackup
        {
            get 
            {
                if (this.Backups == null)
                {
                    return null;
                }

                if (this.Backups.Count == 0)
                {
                    return null;
                }

                return this.Backups.OrderByDescending(b => b.ID).FirstOrDefault();
            }
        }
        #endregion
        #endregion
    }

    /// <summary>
    /// Restore Point Entry
    /// </summary>
    public class RestorePoint
    {
        
        #region Constructor Methods

        public RestorePoint()
        {
        }
        #endregion
        
        #region public properties

        /// <summary>
        /// Fingerprint of the backed-up file
        /// <para>Serialized Name: Fingerprint</para>
        /// </summary>
        [XmlAttribute("Fingerprint")]
        public long Fingerprint { get; set; }

        /// <summary>
        /// Identified for this particular restore point
        /// <para>Serialized Name: ID</para>
        /// </summary>
        [XmlAttribute("ID")]
        public int ID { get; set; }
        #endregion

        #region private methods

        /// <summary>
        /// This value both compares live files with package files and names backup zips.
        /// </summary>
        public static long GetFileFingerprint(string pFullFilePath)
        {
            return Hashing.MurmurHash2.ComputeNormalizedFileHash(pFullFilePath);
        }
        #endregion
    }
}
