/*
 * Treats each top-level file of a section folder as one package and keeps per-file scan results in
 * the game instance. DetectAddons first prunes the section's stored results that failed or lost
 * their file. For each file it then reuses the stored result unless ScanIsExpired finds it stale,
 * and otherwise calls ScanFile and stores what comes back. ScanFile records the file's size, a
 * hash of its last write time and a hash of the whole file as the fingerprint. Subclasses supply
 * Name, PackageType and Version and may override the two public methods.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Text;
using Dratavo.AddOns;
using Dratavo.Hashing;
using Dratavo.Logging;
using Dratavo.Radium.Enumerations;

namespace Dratavo.Radium.PackageFormats
{
	/// <summary>
	/// Scans basic file packages containing raw files, used for most cases
	/// </summary>
	public abstract class BaseScanner : IPackageFormat
	{
		#region Implemented Abstract Members

		public abstract string Name { get; }

		public abstract PackageTypes PackageType { get; }

		public abstract int Version { get; }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public virtual void DetectAddons(IGameInstance gameInstance, CategorySection section)
		{
			DirectoryInfo sectionFolder = section.Directory;

			// Only top-level files are taken, and subfolders are not recursed into.
			FileInfo[] fileInfos = sectionFolder.GetFiles("*.*", SearchOption.TopDirectoryOnly);

			try
			{
				// Drops this section's stored results that did not succeed or whose Foldername no
				// longer names an existing file in the section folder, so those files are
				// rescanned below.
				gameInstance.RemoveInvalidScans((p) => {
					return (p.SectionID == section.ID) && ((p.Status != EScanResultStatus.Success) || (File.Exists(Path.Combine(sectionFolder.FullName, p.Foldername)) == false));
				});
			}
			catch (Exception ex)
			{
				// If pruning throws, the code falls back to ClearScanResults and then carries on
				// with the scan.
				gameInstance.ClearScanResults();

				Logger.Error(ex, "Failed to pull scanresults");
			}

			foreach (FileInfo fileInfo in fileInfos)
			{
				ScanResult scanResult = gameInstance.GetScanResult(fileInfo.Name);

				bool scan = false;

				// A file with no stored result, or with an expired one, is scanned. An expired
				// entry is removed first so the fresh result can be added in its place.
				if (scanResult == null)
				{
					scan = true;
				}
				else if (this.ScanIsExpired(gameInstance.Game, scanResult, fileInfo))
				{
					gameInstance.RemoveScanResult(fileInfo.Name);

					scan = true;
				}

				if (scan)
				{
					scanResult = this.ScanFile(fileInfo, section);

					if (scanResult != null)
					{
						gameInstance.AddScanResult(scanResult);
					}
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public virtual ScanResult ScanFile(FileInfo pFile, CategorySection section)
		{
			if (section.PackageType != this.PackageType)
			{
				return null;
			}

			ScanResult scanResult = new ScanResult(pFile);
			scanResult.SectionID = section.ID;

			if (pFile == null)
			{
				scanResult.Status = EScanResultStatus.DirectoryNotFound;
				return scanResult;
			}

			if (!pFile.Exists)
			{
				scanResult.Status = EScanResultStatus.DirectoryNotFound;
				return scanResult;
			}

			try
			{
				// Each package is a single file, so the count is fixed at one and the size is that
				// file's length in bytes.
				scanResult.FileCount = 1;
				scanResult.FileSize = pFile.Length;

				scanResult.FileDateHash = this.GetFileDateHash(pFile);
			}
			catch (SecurityException ex)
			{
				Logger.Error(ex, "Security Exception in {MethodName}");

				scanResult.Status = EScanResultStatus.SecurityException;
				return scanResult;
			}
			catch (UnauthorizedAccessException ex)
			{
				Logger.Error(ex, "Unauthorized Access Exception in {MethodName}");

				scanResult.Status = EScanResultStatus.SecurityException;
				return scanResult;
			}
			catch (DirectoryNotFoundException ex)
			{
				Logger.Error(ex, "Directory Not Found Exception in {MethodName}");

				scanResult.Status = EScanResultStatus.DirectoryNotFound;
				return scanResult;
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Unknown Exception in {MethodName}");

				scanResult.Status = EScanResultStatus.UnknownException;
				return scanResult;
			}

			// Hash the wnole zip in case there are extra files

			long zipfingerprint = 0;
			List<long> hashes = new List<Int64>();
			Int64 zipHash = 0;

			try
			{
				// The file is checked again right before hashing, and a file gone by now ends the
				// scan as DirectoryNotFound.
				if (File.Exists(pFile.FullName) == false)
				{
					Logger.Error("File not found");

					scanResult.Status = EScanResultStatus.DirectoryNotFound;
					return scanResult;
				}

				zipHash = MurmurHash2.ComputeNormalizedFileHash(pFile.FullName);
			}
			catch (SecurityException ex)
			{
				Logger.Error(ex, "Security Exception in {MethodName}");

				scanResult.Status = EScanResultStatus.SecurityException;
				return scanResult;
			}
			catch (UnauthorizedAccessException ex)
			{
				Logger.Error(ex, "Unauthorized Access Exception in {MethodName}");

				scanResult.Status = EScanResultStatus.SecurityException;
				return scanResult;
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Unknown Exception in {MethodName}");

				scanResult.Status = EScanResultStatus.UnknownException;
				return scanResult;
			}

			// The whole-file hash is both the only entry in IndividualFingerprints and the
			// Fingerprint, so two packages match only when their normalized file hashes are equal.
			hashes.Add(zipHash);
			zipfingerprint = zipHash;

			// Add each individual hash for reference

			
			scanResult.IndividualFingerprints = hashes;
			

			String hashString = zipfingerprint.ToString();
			Byte[] hashStringUtf8 = Encoding.ASCII.GetBytes(hashString);

			scanResult.Fingerprint = zipfingerprint;

			scanResult.Status = EScanResultStatus.Success;

			return scanResult;
		}

		#endregion

		#region Methods



		[MethodImpl(MethodImplOptions.NoInlining)]
		protected Int64 GetFileDateHash(FileInfo file)
		{
			try
			{
				// An empty file gets a date hash of 0 whatever its timestamp, and so does any
				// failure below.
				if (file.Length == 0)
				{
					return 0;
				}

				// The tick count is written as decimal text and hashed as ASCII bytes, so equal
				// write times give equal hashes.
				Byte[] fileBytes = Encoding.ASCII.GetBytes(file.LastWriteTimeUtc.Ticks.ToString());
				Int64 zipHash = MurmurHash2.ComputeHash(fileBytes, false);

				return zipHash;
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Failed to acquire file date hash");

				return 0;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected Boolean ScanIsExpired(Game game, ScanResult scanResult, FileInfo fileInfo)
		{
			// Any one condition expires the result: a creation or write time later than the stored
			// Timestamp, a write time different from the stored one, a game modified after the
			// scan, or a changed size. For example, a stored FileSize of 1024 against a current
			// length of 2048 returns true even when the times match.
			if ((fileInfo.CreationTimeUtc > scanResult.Timestamp) ||
					(fileInfo.LastWriteTimeUtc > scanResult.Timestamp) ||
					(fileInfo.LastWriteTimeUtc != scanResult.LastWriteTimeUtc) ||
					(game.DateModified > scanResult.Timestamp) ||
					(fileInfo.Length != scanResult.FileSize))
			{
				return true;
			}

			return false;
		}

		#endregion
	}
}
