/*
 * Detects Cmod2 packages by reading .mod XML descriptors from a per-game mod data folder and keeps
 * their scan results in the game instance. DetectAddons prunes the section's stored results. For
 * each descriptor it then reuses a stored result unless the inherited ScanIsExpired finds it
 * stale, in which case ScanFile builds a new one. ScanFile takes the package fingerprint from the
 * descriptor's FilenameHash element and hashes each listed source file under the section folder
 * into IndividualFingerprints. Read and hash failures are logged and reported through Status.
 */
using System;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Linq;
using Dratavo.AddOns;
using Dratavo.Common.Extensions;
using Dratavo.Hashing;
using Dratavo.Logging;
using Dratavo.Radium.Enumerations;
using Dratavo.Radium.InstallManagement.Cmod2;

namespace Dratavo.Radium.PackageFormats
{
	/// <summary>
	/// The export lets MEF composition find this class as an IPackageFormat.
	/// </summary>
	[Export(typeof(IPackageFormat))]
	public class Cmod2 : BaseScanner
	{
		#region Fields

		private static readonly LogCategory Log = new LogCategory("Cmod2");

		#endregion

		#region Properties

		public override string Name
		{
			get
			{
				return "CMOD2";
			}
		}

		public override PackageTypes PackageType
		{
			get
			{
				return PackageTypes.Cmod2;
			}
		}

		public override int Version
		{
			get
			{
				return 1;
			}
		}

		#endregion

		#region Methods

		public override void DetectAddons(IGameInstance gameInstance, CategorySection section)
		{
			// Descriptors are looked for in a folder derived from the game's name, not in the
			// section folder, and nothing is scanned when that folder is absent.
			string modDataFolder = CmodUtils.GetModDataFolder(gameInstance.Game.Name);

			if (!Directory.Exists(modDataFolder))
			{
				return;
			}

			FileInfo[] fileInfos = new DirectoryInfo(modDataFolder).GetFiles("*.mod", SearchOption.TopDirectoryOnly);

			int progressCounter = 0;
			double progressTotal = 0d;
			ScanResult scanResult = null;

			try
			{
				gameInstance.RemoveInvalidScans((p) => {
					// Unlike the base scanner, a stored result survives only if its Foldername is
					// an existing directory under the section folder.
					return (p.SectionID == section.ID) && ((p.Status != EScanResultStatus.Success) || (Directory.Exists(Path.Combine(section.Directory.FullName, p.Foldername)) == false));
				});
			}
			catch (Exception ex)
			{
				gameInstance.ClearScanResults();

				Log.Error(ex, "Failed to pull scanresults");
			}

			List<FileInfo> scannedFileInfos = new List<FileInfo>();

			// Copies the enumerated files into the list that the scan loop walks, and any
			// exception here stops detection before scanning.
			foreach (FileInfo fileInfo in fileInfos)
			{
				try
				{
					scannedFileInfos.Add(fileInfo);
				}
				catch (SecurityException ex)
				{
					Log.Error("Unknown Exception. {ExceptionDetails}", ex.CompleteDetails());

					return;
				}
				catch (UnauthorizedAccessException ex)
				{
					Log.Error("Unknown Exception. {ExceptionDetails}", ex.CompleteDetails());

					return;
				}
				catch (DirectoryNotFoundException ex)
				{
					Log.Error("Unknown Exception. {ExceptionDetails}", ex.CompleteDetails());

					return;
				}
				catch (Exception ex)
				{
					Log.Error("Unknown Exception. {ExceptionDetails}", ex.CompleteDetails());

					return;
				}
			}

			foreach (FileInfo pFile in scannedFileInfos)
			{
				// Stored results are looked up and removed by the lower-cased file name.
				scanResult = gameInstance.GetScanResult(pFile.Name.ToLowerInvariant());

				bool scan = false;

				if (scanResult == null)
				{
					scan = true;
				}
				else if (this.ScanIsExpired(gameInstance.Game, scanResult, pFile))
				{
					gameInstance.RemoveScanResult(pFile.Name.ToLowerInvariant());

					scan = true;
				}

				if (scan)
				{
					scanResult = this.ScanFile(pFile, section);

					if (scanResult != null)
					{
						gameInstance.AddScanResult(scanResult);
					}
				}
			}
		}

		public override ScanResult ScanFile(FileInfo file, CategorySection section)
		{
			// The match is case-sensitive, so a file ending in .MOD gets null and nothing is
			// stored for it.
			if (!file.FullName.EndsWith(".mod"))
			{
				return null;
			}

			if (section.PackageType != PackageTypes.Cmod2)
			{
				return null;
			}

			ScanResult scanResult = new ScanResult(file);
			scanResult.SectionID = section.ID;

			Int64 fingerprint = 0;
			List<string> filepaths = new List<string>();

			try
			{
				XDocument modXml;
				// DTDs are ignored and no resolver is set, so no external DTD or entity is fetched
				// while the descriptor loads.
				XmlReaderSettings readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
				using (XmlReader reader = XmlReader.Create(file.FullName, readerSettings))
				{
					modXml = XDocument.Load(reader);
				}

				if (modXml.Root == null)
				{
					return null;
				}

				XElement fingerPrintElement = modXml.Root.Descendants("FilenameHash").FirstOrDefault();

				// A missing FilenameHash element or non-numeric text throws here and ends as
				// UnknownException in the last catch.
				Int64 parsedHash = Int64.Parse(fingerPrintElement.Value);
				fingerprint = parsedHash;

				scanResult.Fingerprint = fingerprint;

				// Each File element's Source attribute is joined to the section folder, and
				// elements without Source are skipped. Under Path.Combine a rooted Source replaces
				// the folder entirely.
				filepaths.AddRange(
				  (from filePath in modXml.Root.Descendants("File")
							 .Select(element => element.Attribute("Source"))
							 .Where(attr => attr != null)
					select Path.Combine(section.Directory.FullName, filePath.Value))
				);
			}
			catch (SecurityException ex)
			{
				Log.Error("Unknown Exception. {ExceptionDetails}", ex.CompleteDetails());

				scanResult.Status = EScanResultStatus.SecurityException;
				return scanResult;
			}
			catch (UnauthorizedAccessException ex)
			{
				Log.Error("Unknown Exception. {ExceptionDetails}", ex.CompleteDetails());

				scanResult.Status = EScanResultStatus.SecurityException;
				return scanResult;
			}
			catch (DirectoryNotFoundException ex)
			{
				Log.Error("Unknown Exception. {ExceptionDetails}", ex.CompleteDetails());

				scanResult.Status = EScanResultStatus.DirectoryNotFound;
				return scanResult;
			}
			catch (Exception ex)
			{
				Log.Error("Unknown Exception. {ExceptionDetails}", ex.CompleteDetails());

				scanResult.Status = EScanResultStatus.UnknownException;
				return scanResult;
			}

			// A descriptor that lists no files is reported as EmptyDirectory, even though its
			// fingerprint was already read.
			if (filepaths.Count == 0)
			{
				scanResult.Status = EScanResultStatus.EmptyDirectory;
				return scanResult;
			}

			filepaths.Sort();
			List<Int64> hashes = new List<Int64>();

			foreach (string filepath in filepaths)
			{
				try
				{
					// Listed files that do not exist are skipped, so if none exist the scan still
					// succeeds with only the main fingerprint.
					if (!File.Exists(filepath))
					{
						continue;
					}

					Int64 hash = MurmurHash2.ComputeNormalizedFileHash(filepath);

					hashes.Add(hash);
				}
				catch (SecurityException ex)
				{
					Log.Error("Unknown Exception. {ExceptionDetails}", ex.CompleteDetails());

					scanResult.Status = EScanResultStatus.SecurityException;
					return scanResult;
				}
				catch (UnauthorizedAccessException ex)
				{
					Log.Error("Unknown Exception. {ExceptionDetails}", ex.CompleteDetails());

					scanResult.Status = EScanResultStatus.SecurityException;
					return scanResult;
				}
				catch (Exception ex)
				{
					Log.Error("Unknown Exception. {ExceptionDetails}", ex.CompleteDetails());

					scanResult.Status = EScanResultStatus.UnknownException;
					return scanResult;
				}
			}

			// Sorting makes the list independent of listing order. The main fingerprint is
			// appended after sorting, so it is always last: hashes 30 and 10 give [10, 30,
			// fingerprint].
			hashes.Sort();
			scanResult.IndividualFingerprints = hashes;

			// Add the main hash in case files are added to the cmod
			scanResult.IndividualFingerprints.Add(fingerprint);

			scanResult.Status = EScanResultStatus.Success;

			return scanResult;
		}

		#endregion
	}
}
