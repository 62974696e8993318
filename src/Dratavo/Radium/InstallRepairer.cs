/*
 * Checks the installed application folder against the file list of an update manifest and
 * re-downloads listed files that are absent or whose hash differs. The static entry point builds
 * an instance, which fetches the manifest from the first update host that answers, scans the
 * folder into FileHash records, and passes them to the download stage. Each flagged file is
 * downloaded as a zip into a version-named temp folder, extracted, and checked against the
 * manifest hash before it is copied over the installed copy. Failures are logged and returned as
 * false rather than thrown.
 */
using System.Threading;
using Dratavo.Logging;
using Dratavo.Radium.Networking;
using Dratavo.UpdaterCore;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using System.Diagnostics;
using System.Windows;
namespace Dratavo.Radium
{
	public class InstallRepairer
	{
		/// <summary>
		/// Missing means the file does not exist locally, and BadData means its hash differs from
		/// the manifest; the repair step downloads both kinds the same way.
		/// </summary>
		private enum OperationType {
			Missing,
			BadData
		}

		/// <summary>
		/// Pairs a manifest entry with its local FileInfo. Name is the manifest-relative path used
		/// to build the URL and temp paths, and FullName is the local absolute path, used only in
		/// log messages.
		/// </summary>
		private class FileHash {
		    readonly AppUpdateFile _File;
		    readonly FileInfo _FileInfo;

		    public OperationType Operation {get; private set;}

		    public FileHash(OperationType type, AppUpdateFile recordedFile, FileInfo info)
			{
				if(recordedFile == null) throw new ArgumentNullException("recordedFile");
				if(info == null) throw new ArgumentNullException("info");

				this.Operation = type;
				this._File = recordedFile;
				this._FileInfo = info;
			}

		    public string Name {get {return _File.Name;}}
		    public string FullName {get {return _FileInfo.FullName;}}
		    public string Hash {get {return _File.Hash;}}
		}

		private static readonly LogCategory Log = new LogCategory("InstallRepairer");

		readonly Uri _Uri;
		readonly ReleaseTypes _ReleaseType;
		readonly Version _Version;
		readonly DirectoryInfo _Directory;

		
		/// <summary>
		/// A null host is logged and returns false here, so callers never reach the constructor's
		/// ArgumentNullException.
		/// </summary>
		public static bool RepairInstallation(Uri host, ReleaseTypes releaseType, Version version)
		{
			if(host == null) {
				Log.Error("cjuKhMJrAqmFh2PM");
				return false;
			}

			var installRepairer = new InstallRepairer(host, releaseType, version);
			return installRepairer.RepairInstallation();
		}
		
		private InstallRepairer(Uri host, ReleaseTypes releaseType, Version version) 
		{                              
		    if(host == null) throw new ArgumentNullException("host");

			_Uri = host;
			_ReleaseType = releaseType;
			_Version = version;

			// All manifest-relative names are resolved against this folder, both when scanning and
			// when replacing.
			this._Directory = new DirectoryInfo(RadiumApp.ApplicationPath);
		}

		/// <summary>
		/// The manifest is fetched before the folder check, and the scan runs before any download.
		/// Any exception along the way is logged and turns into false.
		/// </summary>
		private bool RepairInstallation()
	    {
			Log.Info("mbrKFHNCyaRMKLumoSr7");

			try {
				var update = GetUpdate(this._ReleaseType);
				if(update == null) {
					Log.Error("tP0KfhPFGAsNz5Ir8WDK");
					return false;
				}

				if(!this._Directory.Exists) {
					Log.Error("ryM7gMArUyhDOc7Ek5gK" + RadiumApp.ApplicationPath);
					return false;
				}

				var fileList = GetFileHashes(this._Directory, update);
				var result = RepairFiles(fileList);

				Log.Info("qV3hgRv6cs83AwoAERLF");
				return result;
			} catch(Exception ex) {
				Log.Error(ex);
				return false;
			}
		}

		/// <summary>
		/// Hosts are tried in order and the loop stops at the first non-null manifest; if no host
		/// answers, null is returned. The query uses the running application version, while _Uri
		/// and _Version are only used later to build download URLs.
		/// </summary>
		private static AppUpdate GetUpdate(ReleaseTypes releaseType)
		{
			AppUpdate update = null;
			foreach(var uri in Dratavo.Radium.Networking.ServiceConstants.ApplicationUpdateHosts) {
				update = UpdateManager.Instance.GetAppUpdate(uri, releaseType, RadiumApp.ApplicationVersion, true);
				if(update != null) break;
			}
			return update;
		}
		
		private static FileHash[] GetFileHashes(DirectoryInfo dir, AppUpdate update)
		{
			var sw = Stopwatch.StartNew();

			var fileList = new List<FileHash>();
			foreach (var recordedFile in update.Files)
			{
				var fullpath = Path.Combine(dir.FullName, recordedFile.Name);
				// Entries whose combined path leaves the install folder are skipped entirely. For
				// example, "..\x.dll" under C:\App resolves to C:\x.dll and is never scanned or
				// downloaded.
				if(!IsInsideDirectory(dir, fullpath)) {
					Log.Error("Skipping manifest entry outside the install folder: " + recordedFile.Name);
					continue;
				}
				var info = new FileInfo(fullpath);
				
				if(!info.Exists) {
					Log.Error("9iMCPBMAKO9J7uS0ZHbL" + recordedFile.Name);
					fileList.Add(new FileHash(OperationType.Missing, recordedFile, info));
					continue;
				}

				var currentHash = FileHelper.GetFileHash(fullpath);
				// A matching hash leaves the file off the list. A file whose extension is
				// .gitignore is never flagged, even when its hash differs.
				if(recordedFile.Hash != currentHash && Path.GetExtension(fullpath) != ".gitignore") {
					fileList.Add(new FileHash(OperationType.BadData, recordedFile, info));
				}
			}

			sw.Stop();
			Log.Info("FhkvgveVp8Y6hOrO7XnI" + sw.Elapsed.TotalSeconds.ToString("n3") + "2Ip0lKbUHFON");

			return fileList.ToArray();
		}
		
		private bool RepairFiles(FileHash[] fileList)
		{
			var result = true;

			var sw = Stopwatch.StartNew();
			// Files classed as Missing or BadData are fetched; both are collected and logged
			// by the scan and downloaded here.
			result = result && DownloadFiles(fileList.Where((f) => f.Operation == OperationType.Missing || f.Operation == OperationType.BadData).ToArray());
			sw.Stop();

			Log.Info("9hS7UqhfWLpk5LcUPFRx" + sw.Elapsed.TotalSeconds.ToString("n3") + "2Ip0lKbUHFON");
			return result;
		}

		/// <summary>
		/// One client with a 600 timeout is shared by all files. A failed file sets the result to
		/// false but does not stop the remaining files.
		/// </summary>
		private bool DownloadFiles(FileHash[] fileHashes)
		{
			try {
				var result = true;
				var tempDirUpdate = GetUpdateDir();

				using(var webClient = new WebClientWithTimeout(600)) {
					foreach (var fileHash in fileHashes)
					{
						var ok = DownloadFileAndReplace(webClient, tempDirUpdate, fileHash);
						if(!ok) {
							Log.Error("jhepb6CEdPMuJZ8PKF8d" + fileHash.FullName);
							result = false;
						}
					}
				}
				return result;
			}
			catch (Exception e) {
				Log.Error("4tCriP41A2LzJMvhZTfv", e);
				return false;
			}
		}

		private bool DownloadFileAndReplace(WebClientWithTimeout webClient, string tempDirUpdate, FileHash fileHash)
		{
			try {
			    var tempUpdateFilePath = Path.Combine(tempDirUpdate, fileHash.Name + ".zip");
			    PrepareFileDirectory(tempUpdateFilePath);  

			    // Example: release type Stable, version 1.2.3 and name "bin\a.dll" give the
			    // relative path "Stable/1.2.3/bin/a.dll.zip", which is resolved against the host
			    // URI.
			    var fileUri = new Uri(this._Uri, this._ReleaseType + "/" + _Version + "/" + fileHash.Name.Replace("\\", "/") + ".zip");
				// The steps run in this order, so the installed file is deleted only after the
				// download has been extracted and its hash has been verified.
				if(!TryDownload(webClient, fileUri, tempUpdateFilePath, fileHash)) return false;
				if(!TryExtract(tempDirUpdate, tempUpdateFilePath, fileHash)) return false;
				if(!TryReplace(tempDirUpdate, _Directory.FullName, fileHash)) return false;
			} catch(Exception ex) {
				Log.Error("jhepb6CEdPMuJZ8PKF8d" + fileHash.FullName, ex);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Files go under the temp root plus the version string, for example
		/// ...\1.2.3\bin\a.dll.zip, so subfolders from the manifest name are kept.
		/// </summary>
		private string GetUpdateDir()
		{
			var tempDir = FileHelper.TempPath;
			return Path.Combine(tempDir, this._Version.ToString());
		}
		
		private static bool TryDownload(WebClientWithTimeout webClient, Uri fileUri, string tempUpdateFilePath, FileHash fileHash)
		{
			Log.Info("DWKbgRoiqYKDIhXM2cU8" + fileUri);

			const int MAX_TRIES = 3;
			// There are three attempts, with a one-second pause before the second and third. A
			// download exception or a missing output file moves on to the next attempt.
			for(int i = 1; i <= MAX_TRIES; i++) {
				if(i > 1) {
					Log.Info("dtsarNialb8ygEmMC4pR" + fileHash.Name);
					System.Threading.Thread.Sleep(1000);
				}

				try {
					webClient.DownloadFile(fileUri, tempUpdateFilePath);
				} catch(Exception ex) {
					Log.Info(ex, "Failed to download from '" + fileUri + "'. Saving to '" + tempUpdateFilePath + "'.");
					continue;
				}

				if(!File.Exists(tempUpdateFilePath)) {
					Log.Warn(string.Format("vXM5gmGCrkBeUWAZqg4i", fileHash.Name, tempUpdateFilePath));
					continue;
				}

				Log.Info("0UnlkJky3ihRquQSK1k7" + fileHash.Name);
				return true;
			}
			return false;
		}

		private static bool TryExtract(string tempDirUpdate, string tempUpdateFilePath, FileHash fileHash)
		{
			FileHelper.ExtractFile(tempUpdateFilePath);

			// The extracted file is expected beside the zip, under the manifest name.
			var tempUpdateExtractPath = Path.Combine(tempDirUpdate, fileHash.Name);
			var currentHash = FileHelper.GetFileHash(tempUpdateExtractPath);
			// On a mismatch the zip is kept, and the expected hash, extracted hash and zip hash
			// are logged together.
			if(fileHash.Hash != currentHash) {
				var currentZipHash = FileHelper.GetFileHash(tempUpdateFilePath);
				Log.Error(string.Format("NJqvnMyQhcDfeVmYQYHw", fileHash.Name, fileHash.Hash, currentHash, currentZipHash));
				return false;
			}

			File.Delete(tempUpdateFilePath);
			return true;
		}

		private static bool TryReplace(string tempDirUpdate, string updateDir, FileHash fileHash)
		{
			var oldFilePath = Path.Combine(updateDir, fileHash.Name);
			// The old file is deleted first because File.Copy without overwrite throws when the
			// destination exists.
			if(File.Exists(oldFilePath)) {
				File.Delete(oldFilePath);
			}

			PrepareFileDirectory(oldFilePath);
			File.Copy(Path.Combine(tempDirUpdate, fileHash.Name), oldFilePath);

			if(!File.Exists(oldFilePath)) {
				Log.Warn(string.Format("yEa1Sh4xcyCKW1VM4xSN", fileHash.Name, updateDir));
				return false;
			}
			return true;
		}

		private static bool IsInsideDirectory(DirectoryInfo dir, string path)
		{
			var basePath = Path.GetFullPath(dir.FullName);
			// The trailing separator stops a sibling such as C:\AppOther from matching the base
			// C:\App.
			if(!basePath.EndsWith(Path.DirectorySeparatorChar.ToString())) basePath += Path.DirectorySeparatorChar;
			var fullPath = Path.GetFullPath(path);
			return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
		}

		private static void PrepareFileDirectory(string oldFilePath)
		{
			var baseDir = Path.GetDirectoryName(oldFilePath);
			// GetDirectoryName returns null for a root path, so there is nothing to create;
			// otherwise CreateDirectory does nothing if the folder already exists.
			if(baseDir == null) return;

			Directory.CreateDirectory(baseDir);
		} 
	}
}
