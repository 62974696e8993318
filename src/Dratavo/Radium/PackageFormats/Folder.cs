/*
 * Scans each subfolder of a category section into a cached ScanResult whose fingerprint identifies
 * the folder's contents. DetectAddons first drops this section's results that failed or whose
 * folder is gone. For every subfolder it then reuses the cached result unless cachedDataIsInvalid
 * finds the folder changed, in which case ScanFolder rebuilds it. ScanFolder stores a change
 * signature (top-level entry count and a hash of their write times) that cachedDataIsInvalid
 * compares later. It then hashes the files chosen by generateMatchingListOfFiles, which follows
 * include references inside files through checkForAndAddFileWithin.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Dratavo.AddOns;
using Dratavo.Hashing;

namespace Dratavo.Radium.PackageFormats
{
	[Export(typeof(IPackageFormat))]
	public class Folder : BaseScanner
	{
		public override string Name
		{
			get { return "*"; }
		}

		public override PackageTypes PackageType
		{
			get { return PackageTypes.Folder; }
		}

		public override int Version
		{
			get { return 1; }
		}

		public override void DetectAddons(IGameInstance gameInstance, CategorySection section)
		{
			// Only immediate subfolders are scanned, and each one becomes one ScanResult keyed by
			// its name.
			DirectoryInfo[] dirs = section.Directory.GetDirectories();

			// clean up folders we've deleted
			try
			{
				// The predicate selects this section's results that did not succeed or whose
				// folder no longer exists, so failed scans are dropped and then handled as
				// uncached in the loop below.
				gameInstance.RemoveInvalidScans(
					p =>
					p.SectionID == section.ID
					&& (p.Status != Enumerations.EScanResultStatus.Success || !Directory.Exists(Path.Combine(section.Directory.FullName, p.Foldername))));
			}
			catch (Exception ex)
			{
				// If the selective removal throws, all cached results are cleared, not just this
				// section's.
				gameInstance.ClearScanResults();
				Logging.Logger.Error(ex, "Cannot remove invalid scans from GameInstance. Clearing all ScanResults.");
			}

			foreach (DirectoryInfo dir in dirs)
			{
				// look up the scan metadata for this folder
				ScanResult cachedResult = gameInstance.GetScanResult(dir.Name);
				bool needsScan = false;

				if (cachedResult == null)
				{
					needsScan = true;
				}
				else if (cachedDataIsInvalid(gameInstance.Game, cachedResult, dir))
				{
					gameInstance.RemoveScanResult(dir.Name);
					needsScan = true;
				}

				if (cachedResult != null)
				{
					cachedResult.SectionID = section.ID;
				}

				if (needsScan)
				{
					// ScanFolder also returns results with failure statuses, so those are stored
					// too and are removed by the predicate above on the next pass.
					cachedResult = ScanFolder(gameInstance, dir, section);
					if (cachedResult != null)
						gameInstance.AddScanResult(cachedResult);
				}
			}
		}

		/// <summary>
		/// Determines whether the cached result is valid or has expired
		/// </summary>
		private bool cachedDataIsInvalid(Game pGame, ScanResult pScanResult, DirectoryInfo pFolder)
		{
			FileSystemInfo[] files;
			try
			{
				files = pFolder.GetFileSystemInfos();
			}
			catch (Exception ex)
			{
				Logging.Logger.Error(ex, "Cannot read filesystem, cache invalid.");
				// A folder whose entries cannot be listed is reported as not invalid, so its
				// cached result is kept.
				return false;
			}

			// Any one of these marks the cache stale: the folder was created or written after the
			// scan, its write time differs from the stored one, the game definition changed after
			// the scan, there are no entries, the entry count differs, the write-time hash
			// differs, or any entry was created or written after the scan. Only immediate entries
			// are listed, so a change deeper in a subfolder shows only through that subfolder's
			// own times. Example: a stored FileCount of 3 with 4 entries now gives true.
			return pFolder.CreationTimeUtc > pScanResult.Timestamp ||
				pFolder.LastWriteTimeUtc > pScanResult.Timestamp ||
				pFolder.LastWriteTimeUtc != pScanResult.LastWriteTimeUtc ||
				pGame.DateModified > pScanResult.Timestamp ||
				files.Length == 0 ||
				files.Length != pScanResult.FileCount ||
				getFilenameHash(files) != pScanResult.FileDateHash ||
				files.Any(p => p.LastWriteTimeUtc > pScanResult.Timestamp || p.CreationTimeUtc > pScanResult.Timestamp);
		}

		/// <summary>
		/// Generates a list of files based from scan parameters
		/// </summary>
		/// <param name="pGame">The Game entity used to retrieve information for this platform</param>
		/// <param name="pDirectory">The folder to scan</param>
		/// <param name="section">The category section that describes matching file criteria</param>
		/// <returns>A List of file paths suitable for fingerprinting</returns>
		private List<string> generateMatchingListOfFiles(Game pGame, DirectoryInfo pDirectory, CategorySection section)
		{
			// Any exception, including a missing folder, is logged and returns null, which
			// ScanFolder treats as an empty directory.
			try
			{
				List<string> matchingFileList = new List<string>();
				// Files that match the initial pattern are seeds, and their include references are
				// followed once the full listing is done.
				List<FileInfo> extraInclusionList = new List<FileInfo>();

				// The trailing separator makes relative paths start without one. Example: section
				// directory C:\Data and file C:\Data\pack\main.xml give path pack\main.xml.
				string pathToDirectory = section.Directory.FullName + Path.DirectorySeparatorChar;
				FileInfo[] files = pDirectory.GetFiles("*", SearchOption.AllDirectories);
				foreach (FileInfo file in files)
				{
					// When both patterns are the wildcard, every file is hashed directly and no
					// includes are followed.
					if (section.InitialInclusionPattern == "*" && section.ExtraIncludePattern == "*")
					{
						matchingFileList.Add(file.FullName.ToLowerInvariant());
						continue;
					}

					string path = file.FullName.ToLower().Replace(pathToDirectory.ToLower(), "");

					if (section.InitialInclusionRegex.Match(path).Success)
					{
						extraInclusionList.Add(file);
					}

					// When ExtraIncludeRegex is null, only the seeds and the files their includes
					// reach are listed.
					if (section.ExtraIncludeRegex != null)
					{
						if (section.ExtraIncludeRegex.Match(path).Success)
						{
							matchingFileList.Add(file.FullName.ToLowerInvariant());
						}
					}
				}

				foreach (FileInfo file in extraInclusionList)
				{
					// All seeds share matchingFileList, so a file that several seeds include is
					// listed once.
					checkForAndAddFileWithin(pGame, matchingFileList, file, section);
				}

				return matchingFileList;
			}
			catch (Exception ex)
			{
				Logging.Logger.Error(ex, "Directory does not exist, or file cannot be read");
				return null;
			}
		}

        public static bool FilePathHasInvalidChars(string path)
        {
            // A null or empty path gives false; otherwise the result is true if the path holds any
            // character the platform rejects in paths.
            return (!string.IsNullOrEmpty(path) && path.IndexOfAny(s_invalidPathChars) >= 0);
        }

        private static readonly char[] s_invalidPathChars = Path.GetInvalidPathChars();

		/// <summary>
		/// Recursively adds a file and the files its contents include. The Contains check on the
		/// list stops cycles.
		/// </summary>
		private void checkForAndAddFileWithin(Game pGame, List<string> matchingFileList, FileInfo pIncludeFile, CategorySection section)
		{
			// This is set when the file is listed only to block cycles during the walk; finally
			// then removes it, so it is never hashed.
			bool addedForWalkOnly = false;
			try
			{
					if (!pIncludeFile.Exists)
					{
						return;
					}
				
					// Paths are compared lowercased, as they were added, so a file that is already
					// listed or is being walked is not visited twice.
					if (matchingFileList.Contains(pIncludeFile.FullName.ToLowerInvariant()))
					{
						return;
					}

					// TocFile and FolderPathFingerprint sections hash only the files reached
					// through includes, not the starting file, so for them the file is listed
					// only while its includes are walked.
					if (section.PackageType != PackageTypes.TocFile && section.PackageType != PackageTypes.FolderPathFingerprint)
					{
						matchingFileList.Add(pIncludeFile.FullName.ToLowerInvariant());
					}
					else
					{
						matchingFileList.Add(pIncludeFile.FullName.ToLowerInvariant());
						addedForWalkOnly = true;
					}

					// Without parsing rules the file is still listed for other package types, but
					// nothing inside it is followed.
					if (pGame.FileParsingRules.Count == 0)
					{
						return;
					}

					string fileContents = null;
					using (StreamReader sr = new StreamReader(pIncludeFile.FullName))
					{
						fileContents = sr.ReadToEnd();
						sr.Close();
					}

					// Extension includes the leading dot, so rules match values like ".xml"; a
					// file with no rule is listed but not searched.
					GameFileParsingRule fileParsingRule = pGame.FileParsingRules.FirstOrDefault(p => p.FileExtension == pIncludeFile.Extension.ToLowerInvariant());
					if (fileParsingRule == null)
					{
						return;
					}

					if (fileParsingRule.CommentStripRegex != null)
					{
						// Comments are stripped first, so commented-out includes are not followed.
						fileContents = fileParsingRule.CommentStripRegex.Replace(fileContents, string.Empty);
					}

					MatchCollection matches = fileParsingRule.InclusionRegex.Matches(fileContents);
					foreach (Match match in matches)
					{
						string filepath = null;
						try
						{
							string substring = match.Groups[1].Value;

							if (FilePathHasInvalidChars(substring))
							{
								Logging.Logger.Warn("Include filepath from file inclusion match contains invalid characters. Skipping.", new { filepath = substring });
								// Returning here also skips the remaining matches in this file,
								// not just this one.
								return;
							}

							filepath = Path.Combine(pIncludeFile.DirectoryName, substring);
						}
						catch (Exception ex)
						{
							Logging.Logger.Warn(ex, "Include filepath from file inclusion match contains invalid characters. Skipping.", match.Groups.Count > 1 ? new { filepath = match.Groups[1].Value } : null);
							return;
						}

						checkForAndAddFileWithin(pGame, matchingFileList, new FileInfo(filepath), section);
					}
			}
			catch (Exception ex)
			{
				// Errors such as an unreadable file are logged and not rethrown, so the list keeps
				// whatever was added before the failure.
				Logging.Logger.Error(ex);
			}
			finally
			{
				// This runs on every exit, including early returns, so walk-only entries never
				// remain in the list.
				if (addedForWalkOnly)
				{
					matchingFileList.Remove(pIncludeFile.FullName.ToLowerInvariant());
				}
			}
		}

		/// <summary>
		/// Gets a combination timestamp and filename hash from the folders/files queried
		/// </summary>
		private Int64 getFilenameHash(FileSystemInfo[] files)
		{
			try
			{
				if(files.Length == 0)
				{
					return 0;
				}

				// Only entry write times in ticks feed the hash, not names, joined with commas in
				// listing order. Example: ticks 100 and 200 become "100,200". Any error also
				// yields 0.
				Byte[] bytes = Encoding.ASCII.GetBytes(String.Join(",", files.Select(n => n.LastWriteTimeUtc.Ticks.ToString()).ToArray()));
				return MurmurHash2.ComputeHash(bytes, false);
			}
			catch (Exception ex)
			{
				Logging.Logger.Error(ex, "Error generating file hash");
			}

			return 0;
		}

        public ScanResult ScanFolder(IGameInstance gameInstance, DirectoryInfo pFolder, CategorySection section)
        {
            // The folder constructor stamps Timestamp with the current time, which
            // cachedDataIsInvalid later compares file times against.
            ScanResult csr = pFolder != null ? new ScanResult(pFolder) : new ScanResult();
			csr.SectionID = section.ID;
            if (pFolder == null)
            {
                csr.Status = Enumerations.EScanResultStatus.DirectoryNotFound;
                return csr;
            }

            if (pFolder.Exists == false)
            {
                csr.Status = Enumerations.EScanResultStatus.DirectoryNotFound;
                return csr;
            }

            try
            {
                // This records the same top-level signature that cachedDataIsInvalid checks, so a
                // fresh result matches until the folder changes.
                FileSystemInfo[] FilePaths = pFolder.GetFileSystemInfos();
                csr.FileCount = FilePaths.Length;
                csr.FileDateHash = getFilenameHash(FilePaths);
                // A fingerprint override for the folder replaces hashing entirely and still counts
                // as success.
                if (Fingerprinting.FingerprintOverride.Exists(pFolder.FullName))
                {
                    csr.Fingerprint = Fingerprinting.FingerprintOverride.Read(pFolder.FullName);
                    csr.Status = Enumerations.EScanResultStatus.Success;
                    return csr;
                }
            }
            catch (System.Security.SecurityException sEx)
            {
                Logging.Logger.Error(sEx, "Security exception due to permissions while trying to get files/folders.");
                csr.Status = Enumerations.EScanResultStatus.SecurityException;
                return csr;
            }
            catch (System.UnauthorizedAccessException uEx)
            {
                Logging.Logger.Error(uEx, "Security exception due to insufficient rights while trying to get files/folders.");
                csr.Status = Enumerations.EScanResultStatus.SecurityException;
                return csr;
            }
            catch (DirectoryNotFoundException dEx)
            {
                Logging.Logger.Error(dEx, "Discovered folder does not exits.");
                csr.Status = Enumerations.EScanResultStatus.DirectoryNotFound;
                return csr;
            }
            catch (Exception ex)
            {
                Logging.Logger.Error(ex, "Unknown exception occurred trying to get files/folders for folder fingerprint.");
                csr.Status = Enumerations.EScanResultStatus.UnknownException;
                return csr;
            }

            //filesToHash contains a list of file paths to pass through hashing
            List<string> filesToHash = null;

            try
            {
                filesToHash = generateMatchingListOfFiles(gameInstance.Game, pFolder, section);
            }
            catch (System.Security.SecurityException sEx)
            {
                Logging.Logger.Error(sEx, "Security exception due to permissions while trying to get files/folders.");
                csr.Status = Enumerations.EScanResultStatus.SecurityException;
                return csr;
            }
            catch (System.UnauthorizedAccessException uEx)
            {
                Logging.Logger.Error(uEx, "Security exception due to insufficient rights while trying to get files/folders.");
                csr.Status = Enumerations.EScanResultStatus.SecurityException;
                return csr;
            }
            catch (DirectoryNotFoundException dEx)
            {
                Logging.Logger.Error(dEx, "Discovered folder does not exits.");
                csr.Status = Enumerations.EScanResultStatus.DirectoryNotFound;
                return csr;
            }
            catch (Exception ex)
            {
                Logging.Logger.Error(ex, "Unknown exception occurred trying to get matching files for folder fingerprint.");
                csr.Status = Enumerations.EScanResultStatus.UnknownException;
                return csr;
            }

            // empty directory
            if (filesToHash == null || filesToHash.Count == 0)
            {
                csr.Status = Enumerations.EScanResultStatus.EmptyDirectory;
                return csr;
            }

            // sorting ensures filesHashed will be ordered the same way every time
            filesToHash.Sort();

            List<Int64> filesHashed = new List<Int64>();
            foreach (string filepath in filesToHash)
            {
                Int64 fingerprint = 0;
                // A single unreadable file aborts the whole scan with that status, and no partial
                // fingerprint is kept.
                try
                {
                    fingerprint = MurmurHash2.ComputeNormalizedFileHash(filepath);
                }
                catch (System.Security.SecurityException sEx)
                {
                    Logging.Logger.Error(sEx, "Security exception due to permissions while trying to get a hash for file/folder.");
                    csr.Status = Enumerations.EScanResultStatus.SecurityException;
                    return csr;
                }
                catch (System.UnauthorizedAccessException uEx)
                {
                    Logging.Logger.Error(uEx, "Security exception due to insufficient rights while trying to get a hash for file/folder.");
                    csr.Status = Enumerations.EScanResultStatus.SecurityException;
                    return csr;
                }
                catch (Exception ex)
                {
                    Logging.Logger.Error(ex, "Unknown exception occurred trying to get a hash for file/folder.");
                    csr.Status = Enumerations.EScanResultStatus.UnknownException;
                    return csr;
                }
                filesHashed.Add(fingerprint);               
            }

            // Sorting the hashes by value makes the fingerprint depend only on the set of file
            // hashes, not on path order.
            filesHashed.Sort();

            csr.IndividualFingerprints = filesHashed;

            // Converts each hash to the ASCII for its decimal string representation, then hashes the full collection of ASCII-encoded decimal strings.
            // The resultant hash is the final fingerprint, as must be reproducible across platforms.
            string filesString = String.Empty;
            // Values are joined with no separator. Example: hashes 12 and 345 give "12345", whose
            // ASCII bytes are hashed.
            foreach (Int64 value in filesHashed)
            {
                filesString += value.ToString();
            }

            Byte[] filesHashedASCII = Encoding.ASCII.GetBytes(filesString);

            csr.Fingerprint = MurmurHash2.ComputeHash(filesHashedASCII, false);
            csr.Status = Enumerations.EScanResultStatus.Success;

            return csr;
        }
	}
}
