/*
 * Watches the configured Minecraft instance root and turns file-system events into instance
 * upkeep: importing new instances, rescanning when mod files appear or are renamed, renaming an
 * instance when its folder is renamed, removing instances or uninstalling addons on deletion, and
 * publishing screenshot events. Every watcher callback hands its work to the same injected
 * ISerialQueue. DetermineChangeFileContext maps a path to an instance by the first folder below
 * the root. Off macOS, a created minecraftinstance.json is only recorded in _instancesAdded and is
 * imported on a later Changed event for that path; on macOS it is imported at once. Watch starts
 * everything and re-subscribes to two static events, and Dispose detaches them.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using Dratavo.Common.Threading;
using Dratavo.Logging;
using Newtonsoft.Json;
using Dratavo.Domain.Games.Instance;
using Dratavo.Radium.InstallManagement;
using Autofac;
using Dratavo.Common.IO;
using Dratavo.Radium.Extensions;
using Dratavo.Domain.Platform;
using Dratavo.Domain.Events.Modpacks;
using Dratavo.Radium.Games.Instance;
using Dratavo.Radium.Minecraft;
using Dratavo.Radium.Addons;
using Dratavo.Games.Minecraft.DesktopService;
using Dratavo.Games.Minecraft.DesktopService.Models;
using Dratavo.Domain.Events;
using System.Threading.Tasks;
using Dratavo.Radium;

namespace Dratavo.Games.Minecraft
{
	/// <summary>
	/// Watches the minecraft instance directory for changes.
	/// We currently resolve any folders added to the game directory for possible imports, but
	/// could add functionality to watch for modpacks zip imports etc.
	/// </summary>
	public class MinecraftContentWatcher : IMinecraftContentWatcher, IDisposable
	{
		/// <summary>
		/// Compared against the bare file name, so creating or deleting a file with this name in
		/// any folder under the root is ignored.
		/// </summary>
		private const string kPermissionTestFilename = "FenlaLiaPermissionTest";

		private ISerialQueue _fileWatcherSerialQueue;
		/// <summary>
		/// Starts as an unconfigured watcher. Each Watch call disposes the current one and builds a
		/// replacement, and Dispose leaves the field null.
		/// </summary>
		private FileSystemWatcher _fsw = new FileSystemWatcher();
		private IMinecraftInstanceService _minecraftInstanceService;
		private readonly IGameInstanceRepository _gameInstanceRepository;
		private readonly IGameInstanceScanService _gameInstanceScanService;
		private ILogger _logger;

		private readonly IPlatformResolver _platformResolver;
		/// <summary>
		/// Taken from the provider's MinecraftInstallTaskManager. Its IsBusy flag makes the Created
		/// and Changed handlers drop events; the Renamed and Deleted handlers do not check it.
		/// </summary>
		private readonly InstallTaskManager _gameInstanceInstallTaskManager;
		private readonly IEventBusService _eventBusService;

		public MinecraftContentWatcher(
            ILogger logger,
            ISerialQueue fileWatcherSerialQueue, 
            IMinecraftInstanceService minecraftInstanceService,
			IInstallTaskManagerProvider installTaskManagerProvider,
			IGameInstanceRepository gameInstanceRepository,
			IGameInstanceScanService gameInstanceScanService,
			IPlatformResolver platformResolver,
			IEventBusService eventBusService
			)
		{
			_logger = logger;
			_fileWatcherSerialQueue = fileWatcherSerialQueue;
			_minecraftInstanceService = minecraftInstanceService;
			_gameInstanceRepository = gameInstanceRepository;
			_gameInstanceScanService = gameInstanceScanService;
			_platformResolver = platformResolver;
			_gameInstanceInstallTaskManager = installTaskManagerProvider.MinecraftInstallTaskManager;
			_eventBusService = eventBusService;
		}

		public void Watch(string path)
		{
			if (!Directory.Exists(path))
			{
				return;
			}

			// Disposing the previous watcher first means repeated Watch calls, such as those from
			// OnMinecraftLauncherInstallCompleted, leave only one watcher raising events.
			if (_fsw != null)
			{
				_fsw.Dispose();
				_fsw = null;
			}

			// Removing before adding keeps exactly one handler on each static event however often
			// Watch runs. Without this, every call would add another handler.
			MinecraftPubSub.MinecraftLauncherInstallCompleted -= OnMinecraftLauncherInstallCompleted;
			MinecraftPubSub.MinecraftLauncherInstallCompleted += OnMinecraftLauncherInstallCompleted;

			MinecraftGameInstance.InstancesLoaded -= OnInstancesLoaded;
			MinecraftGameInstance.InstancesLoaded += OnInstancesLoaded;

			try
			{
				_logger.Info("Setting file watcher on instance directory " + path);

				// Path comes from the InstanceRoot setting. A directory that does not exist makes
				// the Path setter throw, in which case the catch logs it and _fsw stays null, so
				// no events arrive.
				_fsw = new FileSystemWatcher
				{
					Path = ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings?.InstanceRoot )
				};

				_fsw.Deleted += OnInstanceFileDeleted;
				_fsw.Renamed += OnInstanceFileRenamed;
				_fsw.Created += OnInstanceFileCreated;
				_fsw.Changed += OnInstanceFileChanged;

				// Combined with IncludeSubdirectories, name and last-write changes anywhere under
				// the root reach the handlers, including mods, screenshots and
				// minecraftinstance.json.
				_fsw.NotifyFilter = NotifyFilters.DirectoryName | NotifyFilters.FileName | NotifyFilters.LastWrite;
				_fsw.IncludeSubdirectories = true;
				_fsw.EnableRaisingEvents = true;
			}
			catch (Exception ex)
			{
				_logger.Error(ex, "Error setting instance folder watcher");
			}
		}

		/// <summary>
		/// Keys and values are both the full path of a minecraftinstance.json seen by the Created
		/// handler off macOS. The Changed handler removes an entry when it imports that path, so
		/// each entry is imported at most once.
		/// </summary>
		private readonly ConcurrentDictionary<string, string> _instancesAdded = new ConcurrentDictionary<string, string>();

		public void Dispose()
		{
			MinecraftPubSub.MinecraftLauncherInstallCompleted -= OnMinecraftLauncherInstallCompleted;
			MinecraftGameInstance.InstancesLoaded -= OnInstancesLoaded;
			_fsw?.Dispose();
			_fsw = null;
		}

		private void OnMinecraftLauncherInstallCompleted(object sender, EventArgs e)
		{
			// Re-runs Watch with the current InstanceRoot, which rebuilds the watcher and
			// re-subscribes both static events.
			Watch(ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings.InstanceRoot));
		}

        private void OnInstancesLoaded(object sender, EventArgs e)
        {
            _minecraftInstanceService.Refresh();
        }

        private async void OnInstanceFileChanged(object sender, FileSystemEventArgs e)
		{
			await _fileWatcherSerialQueue.Enqueue(async () =>
			{
				try
				{
					// Events that arrive during an install are dropped, not deferred. A pending
					// _instancesAdded entry therefore waits for a later Changed event on the same
					// path.
					if (_gameInstanceInstallTaskManager.IsBusy)
					{
						return;
					}

					string importPath;
					// The deferred import from the Created handler happens here; TryRemove ensures
					// that path is not imported again.
					if (_instancesAdded.TryRemove(e.FullPath, out importPath))
					{
						await ImportInstanceAsync(importPath);
					}

					DetermineChangedFileContextResult result = this.DetermineChangeFileContext(e.FullPath);

					if (result == null)
					{
						return;
					}

					MinecraftGameInstance instance = result.GameInstance;
					if (instance == null)
					{
						return;
					}

					// Handle screenshot changes
					if (IsScreenshotFile(instance, new FileInfo(e.FullPath)))
					{
						// false marks a change; the Deleted handler publishes the same event type
						// with true.
						await _eventBusService.Publish(new ModpackScreenshotChangedEvent(instance.Guid.ToString(), e.FullPath, false));
						_logger.Info("Screenshot changed in instance " + instance.Guid.ToString());
					}
				}
				catch (Exception ex)
				{
					_logger.Error(ex, "Failed handling instance file changed event.");
				}
			});
		}

		private async void OnInstanceFileCreated(object sender, FileSystemEventArgs e)
		{
			await _fileWatcherSerialQueue.Enqueue(async () =>
			{
				try
				{
					if (_gameInstanceInstallTaskManager.IsBusy)
					{
						return;
					}

					// Example: for a created folder Root/Pack this is
					// Root/Pack/minecraftinstance.json; for a created
					// Root/Pack/minecraftinstance.json it is that file itself.
					var instanceSettingsFile = GetInstanceSettingsFile(e.FullPath);
					var filename = Path.GetFileName(e.FullPath);

					if (IsPermissionTestFile(filename))
					{
						return;
					}

					// True when a settings file exists at the computed location or the created
					// file has the settings name. This means a folder copied in together with its
					// minecraftinstance.json counts as a new instance.
					if (IsMinecraftInstancePath(instanceSettingsFile, filename))
					{
						try
                        {
							if(_platformResolver.IsMacOS())
                            {
								await ImportInstanceAsync(instanceSettingsFile.FullName);
								return;
                            }

							_instancesAdded[instanceSettingsFile.FullName] = instanceSettingsFile.FullName;
						}
						catch (Exception ex)
						{
							_logger.Error(ex, "Failed adding path " + e.FullPath + " to pending instances list.");
						}

						// Returning here means a new instance's settings file never also triggers
						// a mod scan.
						return;
					}

					DetermineChangedFileContextResult result = this.DetermineChangeFileContext(e.FullPath);

					// Created directories are ignored; only files inside a known instance go on to
					// the scan checks.
					if (result == null || result.IsDirectory)
					{
						return;
					}

					if (result.GameInstance.IsInstalling)
					{
						return;
					}

					var file = new FileInfo(result.FullPath);
					if (!file.Exists)
					{
						return;
					}

					// Only files with a mod extension lying directly in one of the instance's
					// section folders pass. The scan call below is not awaited, so the queued work
					// can finish before the scan does.
					if (!IsChangedFileRelevant(result.GameInstance, file))
					{
						return;
					}

					// This is a file added to the instance; queue a file watcher scan task
					_gameInstanceScanService.RunFullScanAsync(result.GameInstance.Guid);
				}
				catch (Exception ex)
				{
					_logger.Error(ex, "Error processing instance file creation");
				}
			});
		}

		private async void OnInstanceFileRenamed(object sender, RenamedEventArgs e)
		{
			await _fileWatcherSerialQueue.Enqueue(() =>
			{
				try
				{
					// We don't need full scan for this, a detected rename on a .added with assigned InstalledFile guid causes a deactivate to hide the addon
					if (e.OldFullPath.EndsWith(".disabled") || e.FullPath.EndsWith(".disabled")) return;

					// The instance is found from the old path's first folder, which is what lets a
					// renamed instance folder still be matched. FullPath and IsDirectory, however,
					// come from the new path.
					var result = this.DetermineChangeFileContext(e.OldFullPath, e.FullPath);
					if (result == null)
					{
						return;
					}

					if (result.GameInstance.IsInstalling)
					{
						return;
					}

					// New instance path - folder renamed
					if (result.IsDirectory && result.Elements.Length == 1)
					{
						// Elements come from the old path, so one element means the renamed item
						// sits directly under the root. Example: Root/OldPack renamed to
						// Root/NewPack gives [OldPack]. The instance then takes the new name and
						// install path, rebuilds its sections and is saved.
						_logger.Info($"Instance folder {e.OldName} renamed to {e.Name}");
						result.GameInstance.Name = e.Name;
						result.GameInstance.TrySetInstallPath(result.FullPath);
						result.GameInstance.InitializeSections();
						result.GameInstance.SaveToDisk();
						return;
					}

					var file = new FileInfo(result.FullPath);
					if (!file.Exists)
					{
						return;
					}

					if (!IsChangedFileRelevant(result.GameInstance, file))
					{
						return;
					}
					
					// Update modpack mod renames
					foreach (var mod in result.GameInstance.InstalledMods.Where(a => a.InstalledFile != null && Path.Combine(a.ModFolderDir.ToString(), a.FileNameOnDisk) == e.OldFullPath))
					{
						// Mods are matched by exact ordinal comparison of folder plus
						// FileNameOnDisk against the old full path, so a difference in case or
						// separators will not match. e.Name is relative to the watched root, and
						// GetFileName keeps only its last part.
						_logger.Info($"Mod {e.OldName} renamed to {e.Name}");
						if (mod.InstalledFile != null)
						{
							mod.FileNameOnDisk = Path.GetFileName(e.Name);
						}
					}

					// This is a file added to the instance; queue a file watcher scan task
					_gameInstanceScanService.RunFullScanAsync(result.GameInstance.Guid);
				}
				catch (Exception ex)
				{
					_logger.Error(ex, "[Minecraft] Error processing instance rename");
				}
			});
		}

		private async void OnInstanceFileDeleted(object sender, FileSystemEventArgs e)
		{
			await _fileWatcherSerialQueue.Enqueue(() =>
			{
				try
				{
					// Deletions skip the IsBusy check that the Created and Changed handlers apply.
					if (IsPermissionTestFile(Path.GetFileName(e.FullPath)))
					{
						return;
					}

					var result = this.DetermineChangeFileContext(e.FullPath);

					if (result == null || result.GameInstance.IsInstalling)
					{
						return;
					}

					// Check if Instance Folder
					if (result.IsDirectory && FileUtility.GetNormalizedPath(result.FullPath, false).Equals(FileUtility.GetNormalizedPath(result.GameInstance.InstallPath, false)))
					{
						// A deleted path no longer exists, so IsDirectory can only have been set
						// by the root-folder or instance-name checks in
						// DetermineChangeFileContext. When the path equals the install path, the
						// instance is removed and the list refreshed.
						_logger.Info("Filesystem deleted instance folder " + result.GameInstance.Name);
						result.GameInstance.RemoveFromDatabase();
						_minecraftInstanceService.Refresh();
					}

					// Check if some addon file was deleted or renamed
					if (result.IsDirectory == false)
					{
						var instance = result.GameInstance;
						if (instance == null)
						{
							return;
						}
						
						// Handle deleted screenshots
						if (IsScreenshotFile(instance, new FileInfo(e.FullPath)))
						{
							string instanceId = instance.Guid.ToString();
							// Not awaited here, unlike the Changed handler; true marks a deletion.
							_eventBusService.Publish(new ModpackScreenshotChangedEvent(instanceId, e.FullPath, true));
							_logger.Info($"Screenshot deleted: {Path.GetFileName(e.FullPath)} from instance {instanceId}");
						}

						// The file no longer exists so maybe this mod was deleted or renamed on the disk
						if (File.Exists(e.FullPath))
						{
							// A file found at the path again was re-created after the delete
							// event, so its addon is kept.
							return;
						}

						var addonInstance = instance.GetInstalledModByFilePath(e.FullPath);
						if (addonInstance != null && !addonInstance.IsInstalling)
						{
							// Addons still being installed are skipped, so they are not
							// uninstalled while their files are being written.
							instance.UninstallAddon(addonInstance.ID, true, false, true, true);
						}
					}
				}
				catch (Exception ex)
				{
					_logger.Error(ex, "Error processing instance file deletion");
				}
			});
		}

		private async Task ImportInstanceAsync(string path)
		{
			string folderPath;

			// Accepts a folder or a file. A file is replaced by its folder, for example
			// Root/Pack/minecraftinstance.json becomes Root/Pack. GetAttributes throws for a
			// missing path, and both callers' try blocks catch that.
			if ((File.GetAttributes(path) & FileAttributes.Directory) == FileAttributes.Directory)
			{
				folderPath = path;
			}
			else
			{
				folderPath = Path.GetDirectoryName(path);
			}

			// GetDirectoryName returns null for a root path, and nothing is imported in that case.
			if (folderPath == null)
			{
				return;
			}

			await _minecraftInstanceService.ImportInstanceAsync(new DirectoryInfo(folderPath));
			_minecraftInstanceService.Refresh();
		}

		/// <summary>
		/// Elements holds the path segments below the instance root taken from the original path.
		/// FullPath is the new path for renames and the only path otherwise. IsDirectory stays
		/// false unless one of the checks sets it.
		/// </summary>
		internal class DetermineChangedFileContextResult
		{
			public MinecraftGameInstance GameInstance { get; set; }
			public string FullPath { get; set; }
			public bool IsDirectory { get; set; }
			public string[] Elements { get; set; }
		}

		// Resolve the affected instance, folder, and maybe mod file from a change path.
		internal DetermineChangedFileContextResult DetermineChangeFileContext(string path, string newPath = null)
		{

			// Example: with a relative path of Pack/mods/a.jar, elements are [Pack, mods, a.jar]
			// and the instance is looked up at root + Pack. A path whose first folder is no known
			// instance yields null, and any exception, such as one from a missing setting, is
			// logged and also yields null.
			try
			{
				// Remap elements to an array once
				var elements = FileUtility.GetRelativePath(ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings.InstanceRoot ), path).TrimStart(Path.DirectorySeparatorChar).Split(Path.DirectorySeparatorChar);

				var leadingFolderName = elements.FirstOrDefault();
				if (leadingFolderName == null)
				{
					return null;
				}

				var fullFolderPath = Path.Combine(ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings.InstanceRoot), leadingFolderName);
				var instance = _gameInstanceRepository.GetGameInstanceByInstallPath(fullFolderPath) as MinecraftGameInstance;
				if (instance == null)
				{
					return null;
				}

				var result = new DetermineChangedFileContextResult
				{
					GameInstance = instance
				};

				// For renames, the new path is the one checked on disk and returned.
				var fullPath = newPath ?? path;

				// Check for a root folder change
				if (FileUtility.GetNormalizedPath(path, false).Equals(FileUtility.GetNormalizedPath(instance.InstallDirectory.FullName, true)))
				{
					result.IsDirectory = true;
				}
				else if (Directory.Exists(fullPath) || File.Exists(fullPath))
				{
					// An existing path is classified by its attributes. A vanished path stays a
					// non-directory unless the root check above or the name check below applies.
					result.IsDirectory = (File.GetAttributes(fullPath) & FileAttributes.Directory) == FileAttributes.Directory;
				}
				else if (instance.Name == Path.GetFileName(path))
				{
					// Sometimes 2 file change events come in, the first being FileName.GUID temp file then the actual file itself, we'll catch changes here using the name and ignore the second event
					result.IsDirectory = true;
				}

				result.Elements = elements;
				result.FullPath = fullPath;

				return result;
			}
			catch (Exception ex)
			{
				_logger.Error(ex);
			}

			return null;
		}

		private FileInfo GetInstanceSettingsFile(string instanceBasePath)
		{
			// Example: Root/Pack gives Root/Pack/minecraftinstance.json, while a path already
			// ending in that file name is used unchanged.
			return new FileInfo(Path.GetFileName(instanceBasePath) == "minecraftinstance.json" ? instanceBasePath : Path.Combine(instanceBasePath, "minecraftinstance.json"));
		}

		private bool IsPermissionTestFile(string filename)
		{
			return filename == kPermissionTestFilename;
		}

		private bool IsMinecraftInstancePath(FileInfo instanceSettingsFile, string filename)
		{
			// The name check lets a just-created settings file count even if it cannot yet be seen
			// as existing.
			return instanceSettingsFile.Exists || filename == "minecraftinstance.json";
		}

		/// <summary>
		/// Extensions match ignoring case, while folders must match exactly. Example: mods/a.jar
		/// passes if mods is a section, but mods/sub/a.jar does not.
		/// </summary>
		private bool IsChangedFileRelevant(IGameInstance gameInstance, FileInfo file)
		{
			// Ignore files that are not Minecraft mods
			if (!MCConstants.ModFileExtensions.Contains(file.Extension, StringComparer.InvariantCultureIgnoreCase))
			{
				return false;
			}

			// Ignore mods in subdirectories
			return gameInstance.Sections.Any(section => section.Directory.FullName == file.Directory.FullName);
		}

		/// <summary>
		/// Screenshot checker
		/// </summary>
		private bool IsScreenshotFile(IGameInstance gameInstance, FileInfo file)
		{
			// The file must sit directly in the instance's screenshots folder, compared ignoring
			// case. A file with no parent directory is rejected.
			var screenshotsFolderPath = Path.Combine(gameInstance.InstallPath, "screenshots");
			var directory = file.Directory?.FullName;

			if (string.IsNullOrEmpty(directory) || !directory.Equals(screenshotsFolderPath, StringComparison.OrdinalIgnoreCase))
			{
				return false;
			}

			return ScreenshotExtensions.Contains(file.Extension, StringComparer.InvariantCultureIgnoreCase);
		}

		/// <summary>
		/// Checked ignoring case, so ".PNG" counts as a screenshot.
		/// </summary>
		private static readonly string[] ScreenshotExtensions = { ".png", ".jpg", ".jpeg", ".gif", ".webp" };
	}
}
