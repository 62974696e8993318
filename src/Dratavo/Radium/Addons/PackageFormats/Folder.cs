/*
 * Fingerprints folder-style addons, where every immediate subfolder of a category section is one
 * addon. DetectAddons prunes this section's failed or orphaned cached scans, then checks the
 * subfolders in parallel. It keeps a cached ScanResult unless ScanIsExpired finds the folder
 * changed; otherwise it calls ScanFolder. ScanFolder records the folder's entry count and date
 * hash for later expiry checks and honours a fingerprint override file. Failing that, it asks
 * GetMatchingFiles for the files to hash: those matching the section's patterns, plus files
 * reached by following include directives through ProcessIncludeFile. The sorted per-file
 * MurmurHash2 values are then hashed together into the folder fingerprint.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Dratavo.Common.Extensions;
using Dratavo.Domain.Games;
using Dratavo.Domain.Settings;
using Dratavo.Hashing;
using Dratavo.Logging;
using Dratavo.Radium.Addons.Enumerations;
using Dratavo.Radium.Mods.Fingerprinting;

namespace Dratavo.Radium.Addons.PackageFormats
{
	[Export(typeof(IPackageFormat))]
	public class Folder : BaseScanner
	{
		private readonly ILogger _logger;
		private readonly ISettingsRepository _settingsRepository;

		public override GameSectionPackageMapPackageType PackageType => GameSectionPackageMapPackageType.Folder;

		/// <summary>
		/// Both dependencies come from the container. The settings repository supplies the parallel
		/// job count on each DetectAddons call.
		/// </summary>
		public Folder(ILogger logger, ISettingsRepository settingsRepository)
		{
			_logger = logger;
			_settingsRepository = settingsRepository;
		}

		public override void DetectAddons(IGameInstance gameInstance, CategorySection section, bool hashEmptyFiles)
		{

			// Only immediate subdirectories are scanned. This call sits outside any try, so a
			// missing or unreadable section directory makes DetectAddons throw.
			DirectoryInfo[] foldersToScan = section.Directory.GetDirectories();

			try
			{	
				// The predicate picks this section's entries that did not succeed or whose folder
				// no longer exists under the section directory.
				gameInstance.RemoveInvalidScans(p => p.SectionID == section.Id &&
				                                     (p.Status != ScanResultStatus.Success ||
				                                      !Directory.Exists(Path.Combine(section.Directory.FullName, p.Foldername))));
			}
			catch (Exception ex)
			{
				// If pruning throws, ClearScanResults is called and the error is logged; scanning
				// still proceeds.
				gameInstance.ClearScanResults();
				_logger.Warn(ex, "Scanning Exception! Unable to remove stale cached scans");
			}
			var jobCount = _settingsRepository.AdvancedSettings.FileScanJobsCount;
			_logger.Info($"Staring game instance {gameInstance?.Name} mod files scan. " +
			             $"Scanning {foldersToScan.Length} folders using {jobCount} logical cores.");
			var sw = Stopwatch.StartNew();
			// MaxDegreeOfParallelism comes straight from settings. A value of -1 means no limit,
			// while 0 or values below -1 make ParallelOptions throw ArgumentOutOfRangeException.
			// The body calls gameInstance's scan-cache methods from several threads at once.
			Parallel.ForEach(foldersToScan,new ParallelOptions{MaxDegreeOfParallelism = jobCount}, folder =>
			{
				// The lookup uses the folder name exactly as it is on disk, with no lowercasing.
				var scanResult = gameInstance.GetScanResult(folder.Name);

				var needsScan = false;
				if (scanResult == null)
				{
					needsScan = true;
				}
				else if (ScanIsExpired(gameInstance.Game, scanResult, folder))
				{
					gameInstance.RemoveScanResult(folder.Name);
					needsScan = true;
				}
				// A reused result is stamped with the current section id and path, so it reports
				// the section it was found in on this pass.
				if (scanResult != null)
				{
					scanResult.SectionID = section.Id;
					scanResult.SectionPath = section.Directory?.FullName;
				}

				if (needsScan)
				{
					// ScanFolder returns a result object on every path, so failures are cached
					// too, and the pruning predicate drops non-Success entries on the next run.
					scanResult = ScanFolder(gameInstance, folder, section, hashEmptyFiles);
					if (scanResult != null)
					{
						gameInstance.AddScanResult(scanResult);
					}
				}
			});
			_logger.Info($"Completed scanning {foldersToScan.Length} folders from {gameInstance.Name} " +
			             $"category section {section.Directory.FullName}. Operation took {sw.Elapsed}.");
		}

		/// <summary>
		/// Decides whether a cached result must be redone. If listing the folder fails it returns
		/// false and the cache is kept. Only top-level entries are inspected, so a change nested
		/// deeper counts only if it alters a top-level entry.
		/// </summary>
		private bool ScanIsExpired(Game game, ScanResult scanResult, DirectoryInfo directoryInfo)
		{
			FileSystemInfo[] infos;

			try
			{
				infos = directoryInfo.GetFileSystemInfos();
			}
			catch (Exception ex)
			{
				_logger.Warn(ex, "ScanIsExpired Exception!");
				return false;
			}

			// Any one condition expires the scan: the folder was created or written after the
			// scan, or its write time differs from the one captured in the result. It also expires
			// if the game changed after the scan, the folder is empty, the entry count changed, or
			// the entries' date hash differs. An empty folder is therefore rescanned on every
			// detection.
			if (directoryInfo.CreationTimeUtc > scanResult.Timestamp || directoryInfo.LastWriteTimeUtc > scanResult.Timestamp || directoryInfo.LastWriteTimeUtc != scanResult.LastWriteTimeUtc || game.DateModified > scanResult.Timestamp || infos.Length == 0 || infos.Length != scanResult.FileCount || GetFileDateHash(infos) != scanResult.FileDateHash)
			{
				return true;
			}

			// Otherwise, any top-level file or subfolder created or written after the scan time
			// expires it.
			foreach (FileSystemInfo info in infos)
			{
				if (info.LastWriteTimeUtc > scanResult.Timestamp || info.CreationTimeUtc > scanResult.Timestamp)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Returns the full paths to hash, or null on any exception; ScanFolder treats null as
		/// EmptyDirectory. Direct matches come first in the list, followed by the files added while
		/// walking include files. That order lets the trim below remove the walked part by index.
		/// </summary>
		private List<string> GetMatchingFiles(Game game, DirectoryInfo pFolder, CategorySection section, bool hashEmptyFiles = true)
		{
			try
			{
				var matchingFileList = new List<string>();
				var includeFileList = new List<FileInfo>();
				var baseFolder = section.Directory.FullName + Path.DirectorySeparatorChar;

				foreach (var file in pFolder.GetFiles("*.*", SearchOption.AllDirectories))
				{
					// When hashEmptyFiles is false, zero-byte files are dropped before any pattern
					// check.
					if (!hashEmptyFiles && file.Length == 0)
					{
						continue;
					}

					// Due to past dratavo package imports and compatibility reasons, not all packages will have compatible infclude file extension lists.
					// for this to be resolved, one would have to walk all include files to compile a full list of checksums, which would not be desired.
					// a simple solution would be to simply include everything.
					if (section.InitialInclusionPattern == "." && section.ExtraIncludePattern == ".")
					{
						matchingFileList.Add(file.FullName);
					}

					else
					{
						// The relative path is lowercase with the section folder prefix removed.
						// For example, base C:\Games\Mods\ and file C:\Games\Mods\Pack\a.xml give
						// pack\a.xml, and both regexes are matched against that form.
						string relativePath = file.FullName.ToLower().Replace(baseFolder.ToLower(), "");

						// Initial-inclusion matches are not listed here; they are queued as
						// include files to walk later. The same file can also match the extra
						// pattern and be listed directly.
						if (section.InitialInclusionRegex.Match(relativePath).Success)
						{
							includeFileList.Add(file);
						}

						// ExtraIncludeRegex may be null, in which case no file is listed directly
						// in this branch.
						if (section.ExtraIncludeRegex != null && section.ExtraIncludeRegex.Match(relativePath).Success)
						{
							matchingFileList.Add(file.FullName);
						}
					}

				}

				// Marks where the direct matches end; everything ProcessIncludeFile appends lands
				// after this index.
				var directMatchCount = matchingFileList.Count;
				foreach (var includeFile in includeFileList)
				{
					ProcessIncludeFile(game, matchingFileList, includeFile, section);
				}

				// CMOD2 and CTOC sections keep only the direct matches, not the include files walked.
				if (section.PackageType == GameSectionPackageMapPackageType.Cmod2
				||  section.PackageType == GameSectionPackageMapPackageType.Ctoc)
				{
					matchingFileList.RemoveRange(directMatchCount, matchingFileList.Count - directMatchCount);
				}

				return matchingFileList;
			}
			catch (Exception e)
			{
				_logger.Error(e, "Error matching files");
				return null;
			}
		}

		/// <summary>
		/// Depth-first walk that adds pIncludeFile and every file it includes, recursively, with
		/// the shared matchingFileList doubling as the visited set. Any exception is logged and
		/// swallowed, and entries added before the failure remain.
		/// </summary>
		private void ProcessIncludeFile(Game game, List<string> matchingFileList, FileInfo pIncludeFile, CategorySection section)
		{
			try
			{
				// A referenced file that does not exist ends its branch here, which is how
				// dangling include paths are dropped.
				if (!pIncludeFile.Exists)
				{
					return;
				}

				if (matchingFileList.Contains(pIncludeFile.FullName))
				{
					return;
				}

				// CMOD2 and CTOC sections do not keep the include file itself but still follow its
				// includes. It is listed while walking so the Contains check stops cycles, and
				// GetMatchingFiles drops it afterwards for those sections.
				matchingFileList.Add(pIncludeFile.FullName);

				// Without parsing rules the file stays listed but its contents are never read.
				if (game.FileParsingRules.Count() == 0)
				{
					return;
				}

				var fileContents = default(string);
				using (var inputStream = new StreamReader(pIncludeFile.FullName))
				{
					fileContents = inputStream.ReadToEnd();
					inputStream.Close();
				}

				// The rule lookup compares FileExtension with the lowercased extension including
				// its dot, e.g. ".XML" becomes ".xml". Files with no matching rule stay listed but
				// are not followed.
				var fileParsingRule = game.FileParsingRules.FirstOrDefault(p => p.FileExtension == pIncludeFile.Extension.ToLowerInvariant());
				if (fileParsingRule is null)
				{
					return;
				}

				if (fileParsingRule.CommentStripRegex != null)
				{
					// Comments are removed first so that commented-out include directives are not
					// followed.
					fileContents = fileParsingRule.CommentStripRegex.Replace(fileContents, string.Empty);
				}

				// Group 1 of each InclusionRegex match is taken as the referenced path.
				var matchingIncludes = fileParsingRule.InclusionRegex.Matches(fileContents);
				if (matchingIncludes.Count == 0)
				{
					return;
				}

				// If no match points at an existing file, none of them are followed and a warning
				// is logged.
				if (!HasValidFileMatches(pIncludeFile, matchingIncludes))
				{
					_logger.Warn("File " + pIncludeFile.FullName + " has no valid file matches.");
					return;
				}

				foreach (Match matchingInclude in matchingIncludes)
				{
					string includeFilepath = null;
					try
					{
						var matchedFilename = matchingInclude.Groups[1].Value;
						if (matchedFilename == null)
						{
							_logger.Warn("File " + pIncludeFile.FullName + " Match file of " + matchedFilename + " is null. Skipping...");
							continue;
						}

						// One path with invalid characters abandons the rest of this file's
						// includes, not just that match.
						if (FilePathHasInvalidChars(matchedFilename))
						{
							_logger.Error("Invalid include file", new { IncludeFile = matchedFilename });
							return;
						}

						// Backslashes become the platform separator, and the path is resolved
						// relative to the including file's folder. For example, include sub\b.xml
						// inside Pack\a.xml resolves to Pack\sub\b.xml on Windows.
						matchedFilename = matchedFilename.Replace('\u005C', Path.DirectorySeparatorChar);
						includeFilepath = Path.Combine(pIncludeFile.DirectoryName, matchedFilename);
					}
					catch (Exception ex)
					{
						_logger.Error(ex, "Invalid include file", matchingInclude.Groups.Count > 1 ? new { IncludeFile = matchingInclude.Groups[1].Value } : null);
						return;
					}

					// Each referenced file is walked in turn, so the recursion depth follows the
					// length of the include chain.
					ProcessIncludeFile(game, matchingFileList, new FileInfo(includeFilepath), section);
				}
			}
			catch (Exception ex)
			{
				_logger.Error(ex);
			}
		}

		/// <summary>
		/// Returns true as soon as one match resolves to an existing file relative to the include
		/// file. Matches with invalid characters, or that throw, are skipped rather than fatal.
		/// </summary>
		private bool HasValidFileMatches(FileInfo includeFile, MatchCollection matchingIncludes)
		{
			foreach (Match matchingInclude in matchingIncludes)
			{
				try
				{
					var matchedFilename = matchingInclude.Groups[1].Value;
					if (FilePathHasInvalidChars(matchedFilename))
					{
						continue;
					}

					matchedFilename = matchedFilename.Replace('\\', Path.DirectorySeparatorChar);
					var includeFilepath = Path.Combine(includeFile.DirectoryName, matchedFilename);
					if (File.Exists(includeFilepath))
					{
						return true;
					}
				}
				catch (Exception ex)
				{
					_logger.Error(ex, "Parsing the file failed!");
				}
			}

			return false;
		}

		/// <summary>
		/// Cached once in a static field and shared by every call.
		/// </summary>
		private static readonly char[] InvalidPathChars = Path.GetInvalidPathChars();

		/// <summary>
		/// Null or empty paths report false, so they pass this check.
		/// </summary>
		public static bool FilePathHasInvalidChars(string path)
		{
			return (!string.IsNullOrEmpty(path) && path.IndexOfAny(InvalidPathChars) >= 0);
		}

		/// <summary>
		/// Hashes the top-level entries' write times in listing order; for example, ticks 100 and
		/// 200 become "100,200" in ASCII before hashing. An empty array and a failure both give 0.
		/// ScanFolder stores the value, and ScanIsExpired compares it later.
		/// </summary>
		private Int64 GetFileDateHash(FileSystemInfo[] infos)
		{
			try
			{
				if (infos.Length == 0)
				{
					return 0;
				}

				IEnumerable<string> arr = infos.Select(n => n.LastWriteTimeUtc.Ticks.ToString());
				return MurmurHash2.ComputeHash(Encoding.ASCII.GetBytes(string.Join(",", arr.ToArray())), false);
			}
			catch (Exception ex)
			{
				_logger.Error(ex, "GetFileDateHash Exception!");
				return 0;
			}
		}

		/// <summary>
		/// Produces a ScanResult for one addon folder and reports failures through Status. Fields
		/// set before a failure stay on the result.
		/// </summary>
		public ScanResult ScanFolder(IGameInstance gameInstance, DirectoryInfo pFolder, CategorySection section, bool hashEmptyFiles)
		{
			var scanResult = new ScanResult(pFolder)
			{ SectionID = section.Id ,
				SectionPath = section.Directory?.FullName};

			if (pFolder == null)
			{
				scanResult.Status = ScanResultStatus.DirectoryNotFound;
				return scanResult;
			}

			if (!pFolder.Exists)
			{
				scanResult.Status = ScanResultStatus.DirectoryNotFound;
				return scanResult;
			}

			try
			{
				// Entry count and date hash are captured before the override check and before file
				// matching, so override results and results that fail later still carry the values
				// ScanIsExpired compares.
				FileSystemInfo[] infos = pFolder.GetFileSystemInfos();
				scanResult.FileCount = infos.Length;
				scanResult.FileDateHash = GetFileDateHash(infos);

				// With an override, no files are hashed and IndividualFingerprints stays unset.
				if (FingerprintOverride.Exists(pFolder.FullName))
				{
					// this mod was marked for a custom handler. we will use the
					// fingerprint (only) provided in the file
					scanResult.Fingerprint = FingerprintOverride.Read(pFolder.FullName);
					scanResult.Status = ScanResultStatus.Success;

					return scanResult;
				}
			}
			catch (System.Security.SecurityException ex)
			{
				_logger.Warn(ex, "Scan Folder Security Exception");
				scanResult.Status = ScanResultStatus.SecurityException;
				return scanResult;
			}
			catch (UnauthorizedAccessException ex)
			{
				_logger.Warn(ex, "Scan Folder Unauthorized Access Exception");
				scanResult.Status = ScanResultStatus.SecurityException;
				return scanResult;
			}
			catch (DirectoryNotFoundException ex)
			{
				_logger.Error(ex, "Directory Not Found Exception");
				scanResult.Status = ScanResultStatus.DirectoryNotFound;
				return scanResult;
			}
			catch (Exception ex)
			{
				_logger.Warn(ex, "GetFileSystemInfos Unknown Exception");
				scanResult.Status = ScanResultStatus.UnknownException;
				return scanResult;
			}

			List<string> matchingFileList = null;
			try
			{
				// GetMatchingFiles catches its own exceptions and returns null, so errors inside
				// it surface as EmptyDirectory below rather than through these handlers.
				matchingFileList = GetMatchingFiles(gameInstance.Game, pFolder, section, hashEmptyFiles);
			}
			catch (System.Security.SecurityException ex)
			{
				_logger.Warn(ex, "Scan Folder Security Exception");
				scanResult.Status = ScanResultStatus.SecurityException;
				return scanResult;
			}
			catch (UnauthorizedAccessException ex)
			{
				_logger.Warn(ex, "Scan Folder Unauthorized Access Exception");
				scanResult.Status = ScanResultStatus.SecurityException;
				return scanResult;
			}
			catch (DirectoryNotFoundException ex)
			{
				_logger.Error(ex, "Directory Not Found Exception");
				scanResult.Status = ScanResultStatus.DirectoryNotFound;
				return scanResult;
			}
			catch (IOException ex)
			{
				_logger.Warn(ex, "GetMatchingFiles IO Exception");
				scanResult.Status = ScanResultStatus.SecurityException;
				return scanResult;
			}
			catch (Exception ex)
			{
				_logger.Warn(ex, "GetMatchingFiles Unknown Exception");
				scanResult.Status = ScanResultStatus.UnknownException;
				return scanResult;
			}

			if (matchingFileList == null || matchingFileList.Count == 0)
			{
				scanResult.Status = ScanResultStatus.EmptyDirectory;
				return scanResult;
			}

			matchingFileList.Sort();
			var fileFingerprints = new List<Int64>();

			foreach (string file in matchingFileList)
			{
				Int64 murmurHash = 0;
				try
				{
					// A failure on any single file aborts the whole folder, and IO errors are
					// reported as SecurityException.
					murmurHash = MurmurHash2.ComputeNormalizedFileHash(file);
				}
				catch (System.Security.SecurityException ex)
				{
					_logger.Warn(ex, "Get File Fingerprint Security Exception");
					scanResult.Status = ScanResultStatus.SecurityException;
					return scanResult;
				}
				catch (UnauthorizedAccessException ex)
				{
					_logger.Warn(ex, "Get File Fingerprint Unauthorized Access Exception");
					scanResult.Status = ScanResultStatus.SecurityException;
					return scanResult;
				}
				catch (IOException ex)
				{
					_logger.Warn(ex, "Get File Fingerprint IO Exception");
					scanResult.Status = ScanResultStatus.SecurityException;
					return scanResult;
				}
				catch (Exception ex)
				{
					_logger.Error(ex, "Get File Fingerprint Exception");
					scanResult.Status = ScanResultStatus.UnknownException;
					return scanResult;
				}

				fileFingerprints.Add(murmurHash);
			}

			// The numeric sort makes the fingerprint independent of the order in which files were
			// listed.
			fileFingerprints.Sort();
			scanResult.IndividualFingerprints = fileFingerprints;

			// Hashes are concatenated as decimal text with no separator, then hashed as ASCII
			// bytes into the folder fingerprint. For example, [-5, 12, 345] gives "-512345".
			string joinedFingerprints = string.Empty;
			foreach (Int64 item in fileFingerprints)
			{
				joinedFingerprints += item.ToString();
			}

			byte[] buffer = Encoding.ASCII.GetBytes(joinedFingerprints);
			scanResult.Fingerprint = MurmurHash2.ComputeHash(buffer, false);

			scanResult.Status = ScanResultStatus.Success;
			return scanResult;
		}
	}
}
