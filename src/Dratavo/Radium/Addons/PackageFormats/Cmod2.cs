/*
 * Fingerprints CMOD2 packages, where each .cursemod manifest in the game's mod data folder is an
 * XML file listing the package's files by relative path. DetectAddons prunes this section's failed
 * or orphaned cached scans. Then, for every manifest, it reuses the cached ScanResult unless that
 * result is missing or ScanIsExpired calls it stale, in which case ScanFile builds a fresh one and
 * adds it to the game instance. ScanFile takes the package fingerprint straight from the manifest
 * and hashes each listed file that exists under the section directory. It stores those hashes plus
 * the manifest fingerprint as the individual fingerprints.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Dratavo.Common.Extensions;
using Dratavo.Domain.Games;
using Dratavo.Hashing;
using Dratavo.Logging;
using Dratavo.Radium.Addons.Enumerations;
using Dratavo.Radium.InstallManagement.Cmod2;

namespace Dratavo.Radium.Addons.PackageFormats
{
	[Export(typeof(IPackageFormat))]
	public class Cmod2 : BaseScanner
	{
		private static readonly LogCategory Logger = new LogCategory("FingerprintManager (CMOD2)");
		public override GameSectionPackageMapPackageType PackageType => GameSectionPackageMapPackageType.Cmod2;

		public override void DetectAddons(IGameInstance gameInstance, CategorySection section, bool hashEmptyFiles)
		{
			// Manifests live in a per-game folder from CmodUtils, not in the section directory.
			// Without that folder there is nothing to detect, and the method returns before
			// pruning, so the cache is left untouched.
			var cmodFilesFolder = CmodUtils.GetModDataFolder(gameInstance.Game.Name);
			if (!Directory.Exists(cmodFilesFolder))
			{
				return;
			}

			var modFilesFolder = new DirectoryInfo(cmodFilesFolder);
			// Only top-level *.cursemod files count; subfolders are not searched.
			var modFiles = modFilesFolder.GetFiles("*.cursemod", SearchOption.TopDirectoryOnly);

			ScanResult scanResult = null;

			try
			{
				// The predicate selects this section's entries that did not succeed or whose
				// folder name no longer exists as a directory under the section directory.
				gameInstance.RemoveInvalidScans(p => p.SectionID == section.Id &&
													 (p.Status != ScanResultStatus.Success ||
													  !Directory.Exists(Path.Combine(section.Directory.FullName, p.Foldername))));
			}
			catch (Exception ex)
			{
				// If pruning throws, ClearScanResults is called and the error is logged; detection
				// still continues.
				gameInstance.ClearScanResults();
				Logger.Error(ex, "Scanning Exception! Unable to remove stale cached scans");
			}

			// Manifests are collected before any scanning. An exception while collecting ends
			// detection with nothing scanned.
			var foldersToScan = new List<FileInfo>();

			foreach (var folder in modFiles)
			{
				try
				{
					foldersToScan.Add(folder);
				}
				catch (System.Security.SecurityException ex)
				{
					Logger.Warn("Scan Folder Security Exception: {0}", ex.CompleteDetails());
					return;
				}
				catch (UnauthorizedAccessException ex)
				{
					Logger.Warn("Scan Folder Unauthorized Access Exception: {0}", ex.CompleteDetails());
					return;
				}
				catch (DirectoryNotFoundException ex)
				{
					Logger.Warn("Directory Not Found Exception: {0}", ex.CompleteDetails());
					return;
				}
				catch (IOException ex)
				{
					Logger.Warn("Scan Folder IO Exception: {0}", ex.CompleteDetails());
					return;
				}
				catch (Exception ex)
				{
					Logger.Error("GetMatchingFiles Unknown Exception: {0}", ex.CompleteDetails());
					return;
				}
			}

			foreach (var folder in foldersToScan)
			{
				// The cache key is the manifest's file name lowercased, e.g. "MyPack.cursemod"
				// becomes "mypack.cursemod".
				scanResult = gameInstance.GetScanResult(folder.Name.ToLowerInvariant());

				var needsScan = false;
				if (scanResult == null)
				{
					needsScan = true;
				}
				else if (ScanIsExpired(gameInstance.Game, scanResult, folder))
				{
					// The expired entry is removed before the rescan so the fresh result takes its
					// place.
					gameInstance.RemoveScanResult(folder.Name.ToLowerInvariant());
					needsScan = true;
				}

				if (needsScan)
				{
					// ScanFile returns null for files it does not handle. Only non-null results go
					// into the cache, including failed ones that carry an error status; the
					// pruning predicate drops those on the next detection.
					scanResult = ScanFile(folder, section);
					if (scanResult != null)
					{
						gameInstance.AddScanResult(scanResult);
					}
				}
			}
		}

		public override ScanResult ScanFile(FileInfo file, CategorySection section)
		{
			// Both the extension and the section type must fit. A section mapped to another
			// package type yields null even for a .cursemod file, and the extension check is
			// case-sensitive.
			if (!file.FullName.EndsWith(".cursemod") || section.PackageType != GameSectionPackageMapPackageType.Cmod2)
			{
				return null;
			}

			var scanResult = new ScanResult(file)
			{
				SectionID = section.Id,
			};
			// Remains 0 only if parsing fails, and in that case the method returns before the
			// value is used.
			long cmodFingerprint = 0;
			List<string> matchingFileList = new List<string>();
			try
			{
				XDocument cmodFile;
				// DTDs are ignored and no resolver is set, so external entities named in a
				// manifest are not fetched.
				var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
				using (var reader = XmlReader.Create(file.FullName, readerSettings))
				{
					cmodFile = XDocument.Load(reader);
				}
				if (cmodFile.Root == null)
				{
					// something is wrong here, we did not find any data in there that is what we expected to find
					return null;
				}

				// The ManifestFingerprint element in the cursemod 2.0 namespace becomes the
				// package fingerprint as is. If that element is missing or its text is not a valid
				// Int64, the exception reaches the generic catch below and the result gets
				// UnknownException.
				cmodFingerprint = Int64.Parse(cmodFile.Root.Descendants("{http://schemas.dratavo.com/cursemod/2.0}ManifestFingerprint").FirstOrDefault().Value);
				scanResult.Fingerprint = cmodFingerprint;

				// Each File element's RelativePath is resolved against the section directory, not
				// the manifest's folder. File elements without that attribute are skipped.
				matchingFileList.AddRange(
					cmodFile.Root.Descendants("{http://schemas.dratavo.com/cursemod/2.0}File")
					.Select(element => element.Attribute("RelativePath"))
					.Where(attr => attr != null)
					.Select(attr => Path.Combine(section.Directory.FullName, attr.Value)));
			}
			catch (System.Security.SecurityException ex)
			{
				Logger.Error("Scan Folder Security Exception: {0}", ex.CompleteDetails());
				scanResult.Status = ScanResultStatus.SecurityException;
				return scanResult;
			}
			catch (UnauthorizedAccessException ex)
			{
				Logger.Error("Scan Folder Unauthorized Access Exception: {0}", ex.CompleteDetails());
				scanResult.Status = ScanResultStatus.SecurityException;
				return scanResult;
			}
			catch (DirectoryNotFoundException ex)
			{
				Logger.Error("Directory Not Found Exception: {0}", ex.CompleteDetails());
				scanResult.Status = ScanResultStatus.DirectoryNotFound;
				return scanResult;
			}
			catch (Exception ex)
			{
				Logger.Error("GetMatchingFiles Unknown Exception: {0}", ex.CompleteDetails());
				scanResult.Status = ScanResultStatus.UnknownException;
				return scanResult;
			}

			// A manifest that lists no files yields EmptyDirectory, with the fingerprint already
			// set.
			if (matchingFileList.Count == 0)
			{
				scanResult.Status = ScanResultStatus.EmptyDirectory;
				return scanResult;
			}

			// Paths are sorted, but the hashes are sorted again below, so the final list does not
			// depend on manifest order.
			matchingFileList.Sort();
			var fileFingerprints = new List<Int64>();

			foreach (var matchingFile in matchingFileList)
			{
				Int64 murmurHash = 0;
				try
				{
					// Listed files that are missing on disk are skipped silently, so a partly
					// deleted package still succeeds with fewer hashes.
					if (!File.Exists(matchingFile))
					{
						continue;
					}

					murmurHash = MurmurHash2.ComputeNormalizedFileHash(matchingFile);
				}
				catch (System.Security.SecurityException ex)
				{
					Logger.Warn("Get File Fingerprint Security Exception: {0}", ex.CompleteDetails());
					scanResult.Status = ScanResultStatus.SecurityException;
					return scanResult;
				}
				catch (UnauthorizedAccessException ex)
				{
					Logger.Warn("Get File Fingerprint Unauthorized Access Exception: {0}", ex.CompleteDetails());
					scanResult.Status = ScanResultStatus.SecurityException;
					return scanResult;
				}
				catch (IOException ex)
				{
					Logger.Warn("Get File Fingerprint IO Exception: {0}", ex.CompleteDetails());
					// IO failures are reported with the SecurityException status, the same as
					// access denials.
					scanResult.Status = ScanResultStatus.SecurityException;
					return scanResult;
				}
				catch (Exception ex)
				{
					Logger.Error("Get File Fingerprint Exception: {0}", ex.CompleteDetails());
					scanResult.Status = ScanResultStatus.UnknownException;
					return scanResult;
				}

				fileFingerprints.Add(murmurHash);
			}

			// Hashes are sorted numerically and the manifest fingerprint is appended afterwards,
			// so it is always the last element. For example, file hashes [30, 10] with manifest
			// value F give [10, 30, F].
			fileFingerprints.Sort();
			scanResult.IndividualFingerprints = fileFingerprints;
			scanResult.IndividualFingerprints.Add(cmodFingerprint);
			scanResult.Status = ScanResultStatus.Success;
			return scanResult;
		}
	}
}
