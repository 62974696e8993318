/*
 * Turns a sync feature on or off, installs or removes a profiler add-on for enabled game instances
 * whose game ID is 1, watches their saved-settings folders and uploads changed files to a web
 * endpoint. Toggle, Initialize and ProcessWowDBSyncEnabledCommand all lead to Enable or Disable,
 * and Enable calls InitializeEvents, which, once connected, sets up file watchers and a first sync
 * through LoadSyncStatus. A watcher event either posts the changed file at once or parks it in
 * dbFile and sessionSaveFile and starts a 10-second timer that checks again before posting.
 * PostSavedSessionVariablesFile runs StartUpload through a WCF client, then skips the HTTP upload
 * when the user is not logged in, the file is not newer than the last upload, or its hash matches
 * the stored fingerprint.
 */
using System;
using System.IO;
using System.ServiceModel;
using System.Linq;
using Dratavo.Common.Base;
using Dratavo.Common.Extensions;
using Dratavo.Logging;
using Dratavo.Hashing;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Desktop.Models.Settings.Laguna;
using Dratavo.Radium.Desktop;
using Dratavo.Radium.Games;
using Dratavo.Radium.Networking;
using Dratavo.Radium.Settings;
using Ionic.Zip;
using ICSharpCode.SharpZipLib.Core;
using System.Net;
using System.Text;
using Dratavo.CloudServices.Models;
using System.Timers;
using System.Xml;

namespace Dratavo.Radium.WowDB
{
	public class WowDbPlugin : BaseSingleton<WowDbPlugin>
	{
		#region Properties

		/// <summary>
		/// Set once, under syncRoot, by Initialize; ProcessWowDBSyncEnabledCommand reads it under
		/// the same lock to decide whether to enable now or leave it to Initialize.
		/// </summary>
		public bool IsInitialized { get; private set; }

		private static String ServerUrl { get { return "https://" + ServiceConstants.AzerothHost + "/api/wowdb/"; } }
		/// <summary>
		/// Used as both the watcher filter and the search pattern in LoadSyncStatus.
		/// </summary>
		private string dbFileNamePrefix = null;
		/// <summary>
		/// UTC time of the last upload attempt that got past the fingerprint check. A file whose
		/// LastWriteTimeUtc is not later is skipped, e.g. an upload at 12:00:05 skips a file last
		/// written at 12:00:00.
		/// </summary>
		private DateTime? lastProfileUploadTimestamp = null;
		private readonly object syncRoot = new object();
		/// <summary>
		/// Records a sync-on command that arrived before Initialize; Initialize ORs it with the
		/// configured value.
		/// </summary>
		private bool syncEnabledSettingRetrieved = false;
		/// <summary>
		/// Makes InitializeEvents set up watchers at most once; it stays false while the service is
		/// not connected, so a later Enable tries again.
		/// </summary>
		private bool initialized = false;
		private System.Timers.Timer tm;
		/// <summary>
		/// dbFile and sessionSaveFile form the pending pair; while either is non-null,
		/// SaveWatcherChanged ignores new events, and TimerElapsed clears both.
		/// </summary>
		private FileInfo dbFile;
		private FileInfo sessionSaveFile;
		/// <summary>
		/// Chooses which check TimerElapsed applies: a locked log file in marker mode, or an
		/// existing session file otherwise.
		/// </summary>
		private bool savedVariables = false;

		private bool m_IsEnabled;
		private bool IsEnabled
		{
			get { return m_IsEnabled; }
			set { m_IsEnabled = value; }
		}

		#endregion

		#region Enable / Disable

		/// <summary>
		/// Toggles the WowDB sync behavior
		/// </summary>
		public void Toggle(bool isEnabled)
		{
			// Returns early on an unchanged state, so repeated calls do not reinstall or uninstall
			// profiler add-ons.
			if (this.IsEnabled == isEnabled)
				return;

			ToggleAndInit(isEnabled);
		}

		/// <summary>
		/// Processes the WowDB sync command.
		/// This will also set the setting to true.
		/// </summary>
		public void ProcessWowDBSyncEnabledCommand()
		{
			try
			{
				var initializePlugin = false;
				Logger.Info("SYNC STARTING: Setting synch turned ON.");
				Laguna.Settings.RaiseWowDbSyncEnabledUpdated(true);

				// Checking IsInitialized and setting the deferred flag under the lock that
				// Initialize uses means the request is either handled here or seen by Initialize.
				lock (syncRoot)
				{
					BaseSettings<AddonSettings>.Instance.WowdbSyncEnabled = true;
					if (this.IsInitialized)
						initializePlugin = true;
					else
					{
						Logger.Info("Setting synch turned ON: Delayed; plugin is not yet initialized.");
						this.syncEnabledSettingRetrieved = true;
					}
				}

				// Enable runs outside the lock because it does file and network work.
				if (initializePlugin)
				{
					Logger.Info("Setting synch turned ON; Plugin already initialized.");
					this.Enable();
				}
			}
			catch (Exception ex)
			{
				Logger.Error(ex);
			}
		}
		public void Initialize()
		{
			lock (syncRoot)
			{
				// Only the first call gets past this point.
				if (this.IsInitialized)
					return;

				this.IsInitialized = true;
			}

			var isEnabled = Laguna.Config(c => c.Settings.Addons.General.WowDBSyncEnabled, false, false);

			Logger.Info(string.Format("WowDbPlugin.Initialize() = {0}. syncEnabledSettingRetrieved:{1}", isEnabled, syncEnabledSettingRetrieved));
			// Calls ToggleAndInit rather than Toggle, so Enable or Disable always runs here even
			// when IsEnabled already holds the same value.
			ToggleAndInit(syncEnabledSettingRetrieved || isEnabled);
		}
		private void ToggleAndInit(bool isEnabled)
		{
			this.IsEnabled = isEnabled;
			if (isEnabled)
				Enable();
			else
				Disable();
		}
		public void InitializeEvents()
		{
			if (!this.IsEnabled)
				return;
			// When not connected, nothing is marked done, so a later Enable can still load the
			// sync status.
			if (!initialized && ServiceProxy.Instance.IsConnected)
			{
				try
				{
					LoadSyncStatus();
				}
				catch (Exception ex)
				{
					Logger.Error("Error Initializing WowDB AppRules - {0}".FormatWith(ex.CompleteDetails()));
				}

				// Set even when LoadSyncStatus threw, so a failed setup is not retried.
				initialized = true;
			}
		}
		public void Enable()
		{
			this.IsEnabled = true;
			this.InitializeEvents();

			try
			{
				// The ToList snapshot is taken before add-ons are installed for each matching
				// instance.
				var currentWowPacks = GameInstanceDatabase.Instance.EnabledGamesInstances.Where(x => x is AddonGameInstance && x.Game != null && x.Game.ID == 1).ToList();
				foreach (var gi in currentWowPacks.OfType<AddonGameInstance>())
				{
					EnsureProfileAddon(gi as IGameInstance, true);
				}
			}
			catch (Exception ex)
			{
				Logger.Error("Error enabling WowDB AppRules - {0}".FormatWith(ex.CompleteDetails()));
			}
		}

		public void Disable()
		{
			// Watchers set up earlier stay in place; SaveWatcherChanged checks IsEnabled and
			// ignores events while disabled.
			this.IsEnabled = false;
			try
			{
				var currentWowPacks = GameInstanceDatabase.Instance.EnabledGamesInstances.Where(x => x is AddonGameInstance && x.Game != null && x.Game.ID == 1).ToList();
				foreach (var gi in currentWowPacks.OfType<AddonGameInstance>())
				{
					EnsureProfileAddon(gi as IGameInstance, false);
				}
			}
			catch (Exception ex)
			{
				Logger.Error("Error enabling WowDB AppRules - {0}".FormatWith(ex.CompleteDetails()));
			}
		}

		private void LoadSyncStatus()
		{
			foreach (var process in Dratavo.Radium.Games.GameInstanceDatabase.Instance.EnabledGamesInstances)
			{
				if (process.GameTypeID == 1)
				{
					// The watched folder is the install path combined with the game's add-on
					// settings folder.
					var saved = new DirectoryInfo(Path.Combine(process.InstallPath, process.Game.AddOnSettingsStartingFolder));

					if (saved.Exists)
					{
						// Reports changes to matching files in any subfolder to
						// SaveWatcherChanged.
						var sessionSaveWatcher = new FileSystemWatcher
						{
							Path = saved.FullName,
							Filter = dbFileNamePrefix,
							IncludeSubdirectories = true
						};

						sessionSaveWatcher.Changed += SaveWatcherChanged;
						sessionSaveWatcher.EnableRaisingEvents = true;

						try
						{
							var saveFiles = saved.GetFiles(dbFileNamePrefix, SearchOption.AllDirectories);

							// Posts only when exactly one file matches; several matches are just
							// logged, and none does nothing.
							if (saveFiles.Count() == 1)
							{
								// Taken together, the branches below post unless a stored
								// fingerprint, with 0 meaning none stored, equals this hash.
								var saveFileHash = GenerateFileHash(saveFiles[0].FullName);

								// when its the first time do a sync.
								if (BaseSettings<AddonSettings>.Instance.WowdbSyncFingerprint == 0)
								{
									this.PostSavedSessionVariablesFile(saveFiles[0]);
								}
								else if (BaseSettings<AddonSettings>.Instance.WowdbSyncFingerprint != saveFileHash)
								{
									// if its the second or further time, just sync
									this.PostSavedSessionVariablesFile(saveFiles[0]);
								}
							}
							else if (saveFiles.Count() > 1)
							{
								Logger.Info("WowDb Plugin - More than one file found - Count: {0}".FormatWith(saveFiles.Count()));
							}
						}
						catch (Exception ex)
						{
							Logger.Info("WowDb Plugin - LoadSyncStatus error: {0}".FormatWith(ex.CompleteDetails()));
						}
					}
				}
			}
		}
		/// <summary>
		/// Tries an exclusive read/write open. Any IOException, which includes
		/// FileNotFoundException, returns true, so a missing file also counts as blocked; other
		/// exceptions reach the caller.
		/// </summary>
		private bool PossiblyBlocked(FileInfo file)
		{
			FileStream stream = null;

			try
			{
				stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
			}
			catch (IOException)
			{
				return true;
			}
			finally
			{
				if (stream != null)
				{
					stream.Close();
				}
			}
			return false;
		}

		private void SaveWatcherChanged(object sender, FileSystemEventArgs e)
		{
			if (!this.IsEnabled)
				return;

			try
			{
				FileInfo file = new FileInfo(e.FullPath);

				if (!file.Exists)
					return;

				// Only one file can be pending at a time.
				if (sessionSaveFile != null || dbFile != null)
					return;

				DirectoryInfo addonsDir = null;

				try
				{
					// Goes four folders up from the changed file; a null parent on the way throws,
					// which is logged, and addonsDir stays null so the method returns.
					addonsDir = file.Directory.Parent.Parent.Parent.Parent;
				}
				catch (Exception tskEx)
				{
					Logger.Warn(tskEx);
				}

				if (addonsDir == null)
					return;

				var logsDir = addonsDir.GetDirectories("_SavedVariables_", SearchOption.TopDirectoryOnly).FirstOrDefault();

				savedVariables = false;

				// Any one of these marker files switches to marker mode and replaces logsDir with
				// a fixed subpath under the add-ons folder.
				if (File.Exists(Path.Combine(addonsDir.FullName, "SAVEDVARIABLES_SAVEDVARIABLES.txt"))
					|| File.Exists(Path.Combine(addonsDir.FullName, "savedvariables_savedvariables.txt"))
					|| File.Exists(Path.Combine(addonsDir.FullName, "SAVEDVARIABLES_choosescope.txt"))
					|| File.Exists(Path.Combine(addonsDir.FullName, "_ENABLEPROFILING_SaveThisVarset_.txt")))

				{
					Logger.Info("SAVEDVARIABLES PROFILER FOUND");
					savedVariables = true;
					logsDir = new DirectoryInfo(Path.Combine(addonsDir.FullName, "interface\\WTF\\.LocalCache\\WOW-A210407-A210411-A210553\\"));
				}

				if (logsDir == null || !logsDir.Exists)
					return;

				// In normal mode, an existing wow_sessions_save file defers the post.
				if (!savedVariables)
					this.sessionSaveFile = logsDir.GetFiles("wow_sessions_save", SearchOption.TopDirectoryOnly).FirstOrDefault();
				else
				{
					// In marker mode, a locked or missing log file defers the post; when it is
					// free, sessionSaveFile stays null and the file is posted below at once.
					var isBlocked = PossiblyBlocked(new FileInfo(Path.Combine(logsDir.FullName, "addonVariableSaver.log")));

					if (isBlocked)
					{
						Logger.Info("File is blocked");
						this.sessionSaveFile = new FileInfo(Path.Combine(logsDir.FullName, "addonVariableSaver.log"));
					}
					else
					{

						Logger.Info("File is free");

					}

				}


				if (this.sessionSaveFile != null)
				{
					this.dbFile = file;

					// The timer ticks after 10,000 ms; TimerElapsed disposes it on the first tick,
					// so it acts once.
					this.tm = new System.Timers.Timer(TimeSpan.FromSeconds(10).TotalMilliseconds);
					this.tm.Elapsed += TimerElapsed;
					this.tm.Enabled = true;
				}
				else
				{
					PostSavedSessionVariablesFile(file);
				}
			}
			catch (Exception ex)
			{
				Logger.Error("WowDb Plugin - SaveWatcherChanged error - {0}".FormatWith(ex.CompleteDetails()));
			}
		}

		private void TimerElapsed(object sender, ElapsedEventArgs e)
		{
			try
			{
				// Tears the timer down first so it cannot fire again, even if a later step returns
				// early.
				this.tm.Enabled = false;
				this.tm.Elapsed -= TimerElapsed;
				this.tm.Dispose();
				this.tm = null;
			}
			catch (Exception ex)
			{
				Logger.Error("WowDbPlugin. Timer elapsed - {0}".FormatWith(ex.CompleteDetails()));
			}

			// If the log is still locked, or the session file still exists, the pending file is
			// dropped without posting.
			if (savedVariables)
			{
				Logger.Info("savedVariables + ");
				var isBlocked = PossiblyBlocked(sessionSaveFile);

				if (isBlocked)
				{
					Logger.Info("File is blocked - Cancelling operation");
					this.dbFile = null;
					this.sessionSaveFile = null;
					return;
				}
			}
			else
			{
				sessionSaveFile.Refresh();
				if (sessionSaveFile.Exists)
				{
					Logger.Info("wow_session_save found - Cancelling operation");
					this.dbFile = null;
					this.sessionSaveFile = null;
					return;
				}
			}


			Logger.Info("File found? ");

			// Clearing both fields at the end lets the next watcher event be accepted.
			if (this.dbFile == null)
				return;

			if (dbFile.Exists)
				this.PostSavedSessionVariablesFile(this.dbFile);

			this.dbFile = null;
			this.sessionSaveFile = null;
		}

		private void StartUpload(IGameInstance gameProcess)
		{
			try
			{
				CanUploadResponse canUpload = null;

				using (var client = GetWowDBServiceClient())
				{
					// The service answers whether this user may upload and which file patterns to
					// send.
					canUpload = client.CanUploadFile(ServiceProxy.Instance.UserID);
				}

				if (!canUpload.CanUpload)
					return;

				var dir = new DirectoryInfo(gameProcess.InstallPath);

				using (var client = GetWowDBServiceClient())
				{
					foreach (var type in canUpload.FileTypes)
					{
						// Each pattern is searched recursively under the install path.
						var suppFiles = dir.GetFiles(type, SearchOption.AllDirectories);

						foreach (var item in suppFiles)
						{
							try
							{
								using (var stream = File.OpenRead(item.FullName))
								{
									MemoryStream mem = new MemoryStream();
									// The buffer is sized to the file length and its position
									// stays 0, so CreateToMemoryStream copies from the start.
									mem.SetLength(stream.Length);
									stream.Read(mem.GetBuffer(), 0, (int)stream.Length);

									client.UploadDbFile(item.Name, ServiceProxy.Instance.UserID, CreateToMemoryStream(mem, item.Name));

									Logger.Info("Uploaded DB file (SavedVariables): {0}".FormatWith(item.Name));
								}
							}
							catch (Exception ex)
							{
								// A failing file is logged and the loop goes on with the next one.
								Logger.Error("Error uploading DB file - {0}".FormatWith(ex.CompleteDetails()));
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Error("WowDb - StartUpload error: {0}".FormatWith(ex.CompleteDetails()));
			}
		}

		private static long GenerateFileHash(string path)
		{
			// The result is compared with the stored WowdbSyncFingerprint to detect changes.
			return MurmurHash2.ComputeNormalizedFileHash(path);
		}

		public MemoryStream CreateToMemoryStream(MemoryStream memStreamIn, string zipEntryName)
		{
			MemoryStream output = new MemoryStream();
			// Passing true keeps output open, so Close finishes the zip without closing the stream
			// being returned.
			ZipOutputStream zipStream = new ZipOutputStream(output, true);

			// Makes a zip with a single entry named zipEntryName, compressed at level 3; the
			// position is reset so the caller reads from the start.
			zipStream.CompressionLevel = Ionic.Zlib.CompressionLevel.Level3;

			ZipEntry entry = new ZipEntry();
			entry.FileName = zipEntryName;
			entry.CreationTime = DateTime.Now;

			zipStream.PutNextEntry(entry.FileName);

			StreamUtils.Copy(memStreamIn, zipStream, new byte[4096]);
			zipStream.Close();

			output.Position = 0;

			return output;
		}
		private void PostSavedSessionVariablesFile(FileInfo file)
		{
			try
			{
				if (ServiceProxy.Instance.SessionID.IsNullOrEmpty())
				{
					Logger.Info("Unable to sync WowDB data, user not logged in.");
					return;
				}

				if (this.lastProfileUploadTimestamp != null)
				{
					if (this.lastProfileUploadTimestamp >= file.LastWriteTimeUtc)
					{
						Logger.Info("WowDb Synch - This SavedVariables file has already been uploaded. Skipping...");
						return;
					}
				}

				// Finds the first enabled instance whose install path is a case-insensitive
				// substring of the file's path.
				var currentWowInstance = GameInstanceDatabase.Instance.EnabledGamesInstances.FirstOrDefault(p => file.FullName.ToLowerInvariant().Contains(p.InstallPath.ToLowerInvariant()));

				// StartUpload runs before the fingerprint check, so it runs even for unchanged
				// files.
				if (currentWowInstance != null)
					this.StartUpload(currentWowInstance);

				var fingerprint = GenerateFileHash(file.FullName);

				if (BaseSettings<AddonSettings>.Instance.WowdbSyncFingerprint == fingerprint)
				{
					Logger.Info("WowDb Synch - Identical Fingerprint. Skipping...");
					return;
				}

				// Set before the upload, so a failed upload still blocks this file until it is
				// written again.
				this.lastProfileUploadTimestamp = DateTime.UtcNow;

				using (var client = new WebClientWithTimeout(60, null))
				{
					// Uses the system proxy with default credentials.
					var proxy = WebRequest.GetSystemWebProxy();
					proxy.Credentials = CredentialCache.DefaultCredentials;
					client.Proxy = proxy;
					client.UseDefaultCredentials = true;

					try
					{
						// The session ID is sent as the Cookie header.
						client.Headers["Cookie"] = Dratavo.Common.Base.BaseSingleton<Dratavo.Radium.Networking.ServiceProxy>.Instance.SessionID;
						var byteArray = File.ReadAllBytes(file.FullName);
						client.UploadData(ServerUrl, byteArray);

						// After a successful upload the fingerprint goes to both stores, the
						// timestamp is raised, and the local file is deleted so it is not posted
						// again.
						Laguna.Config(c => c.Settings.Addons.General.WowDBSyncFingerprint = fingerprint, 0L, false);
						BaseSettings<AddonSettings>.Instance.WowdbSyncFingerprint = fingerprint;

						Logger.Info("WowDb Synch - Uploaded new SavedVariables successfully.");
						BaseSettings<AddonSettings>.Instance.WowdbSyncTimestamp = DateTime.UtcNow;
						Laguna.Settings.RaiseWowDbSyncTimestampUpdated(BaseSettings<AddonSettings>.Instance.WowdbSyncTimestamp);
						file.Delete();
					}
					catch (Exception ex)
					{
						Logger.Error("Error Uploading SavedVarialbes: {0}".FormatWith(ex.CompleteDetails()));
					}
				}
			}
			catch (Exception exc)
			{
				Logger.Error("Error at PostSavedSessionVariablesFile. {0}".FormatWith(exc.CompleteDetails()));
			}
		}

		public void EnsureProfileAddon(IGameInstance gameInstance)
		{
			// Uses the current IsEnabled to decide whether to install or remove.
			EnsureProfileAddon(gameInstance, this.IsEnabled);
		}

		private static void EnsureProfileAddon(IGameInstance gameInstance, bool enable)
		{
			var addonsGameProcess = gameInstance as AddonGameInstance;

			if (addonsGameProcess == null || addonsGameProcess.Game == null)
				return;

			// Only add-on instances with game ID 1 are handled.
			if (addonsGameProcess.Game.ID != 1)
				return;

			if (enable)
			{
				addonsGameProcess.InstallProfilerAddon();
			}
			else
			{
				var installedAddon = addonsGameProcess.InstalledProfilerAddon;
				// Removes the profiler add-on only when it is installed and not a working copy.
				if (installedAddon != null && !installedAddon.IsWorkingCopy)
				{
					addonsGameProcess.UninstallProfilerAddon();
				}
			}
		}

		#endregion

		#region Service Initialization

		/// <summary>
		/// Initializes AuthenticationToken with the user's ID and token, then builds a client over
		/// a transport-secured binding switched to MTOM; StartUpload disposes each client with
		/// using.
		/// </summary>
		public static WowDbServiceClient GetWowDBServiceClient()
		{
			Uri serviceUri = new Uri("https://" + ServiceConstants.AzerothHost + "/API/wowdb/");

			Logger.Debug("WCF BASE ADDRESS: {0}".FormatWith(serviceUri.AbsoluteUri));

			AuthenticationToken.Initialize(Dratavo.Common.Base.BaseSingleton<Dratavo.Radium.Networking.ServiceProxy>.Instance.UserID, Dratavo.Common.Base.BaseSingleton<Dratavo.Radium.Networking.ServiceProxy>.Instance.Token);
			BasicHttpBinding binding = GetHttpBinding();
			binding.MessageEncoding = WSMessageEncoding.Mtom;
			WowDbServiceClient rapi = new WowDbServiceClient(binding, new EndpointAddress(serviceUri));


			Logger.Debug("AuthenticationSAM CONNECTED {0}".FormatWith(serviceUri.AbsoluteUri));

			return rapi;
		}
		/// <summary>
		/// Uploads may take up to five minutes and stream their request, while responses are
		/// buffered and capped at 65,536 bytes; the Text encoding set here is replaced with MTOM by
		/// GetWowDBServiceClient.
		/// </summary>
		private static BasicHttpBinding GetHttpBinding()
		{
			// Create binding
			var binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport);
			binding.AllowCookies = false;
			binding.CloseTimeout = TimeSpan.FromSeconds(10);
			binding.OpenTimeout = TimeSpan.FromSeconds(10);
			binding.ReceiveTimeout = TimeSpan.FromSeconds(30);
			binding.SendTimeout = TimeSpan.FromMinutes(5);
			binding.UseDefaultWebProxy = true;
			binding.BypassProxyOnLocal = false;
			binding.HostNameComparisonMode = HostNameComparisonMode.StrongWildcard;
			binding.MaxBufferPoolSize = 524288;
			binding.MaxBufferSize = 65536;
			binding.MaxReceivedMessageSize = 65536;
			binding.MessageEncoding = WSMessageEncoding.Text;
			binding.TextEncoding = Encoding.UTF8;
			binding.TransferMode = TransferMode.StreamedRequest;
			binding.ReaderQuotas = GetDefaultReaderQuotas();
			return binding;
		}
		private static XmlDictionaryReaderQuotas GetDefaultReaderQuotas()
		{
			// Limits on XML reading for replies: 64 levels of nesting and string content of up to
			// 640,000 characters.
			var result = new XmlDictionaryReaderQuotas();
			result.MaxArrayLength = 16384;
			result.MaxBytesPerRead = 4096;
			result.MaxNameTableCharCount = 16384;
			result.MaxDepth = 64;
			result.MaxStringContentLength = 640000;
			return result;
		}

		#endregion
	}
}
