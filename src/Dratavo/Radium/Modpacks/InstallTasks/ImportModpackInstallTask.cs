/*
 * Imports a zipped modpack. It unpacks the archive into a temp folder, steps into a single
 * wrapping folder if there is one, reads manifest.json, and runs a child ModpackInstallTask built
 * from the manifest to create the profile. It then registers the resulting instance. The steps run
 * in this fixed order because each reads state the previous one set: _tempFolder, then _manifest,
 * then _instance. The temp folder is removed in a finally block on success or failure, and
 * failures are logged and rethrown.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.FenlaLia.Localization;
using Dratavo.Domain.Events.Modpacks;
using Dratavo.Domain.Mods.Files;
using Dratavo.Domain.Modpacks;
using Dratavo.Logging;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Modpacks.Extensions;
using Dratavo.Radium.Modpacks.Models;
using Newtonsoft.Json;
using L = Dratavo.FenlaLia.Localization.Dratavo_Radium_Localization_L;

namespace Dratavo.Radium.Modpacks.InstallTasks
{
	public class ExportModpackResult
	{
		public string Message { get; set; }

		public bool Success { get; set; }

		public string ResultPath { get; set; }
	}

	internal class ImportModpackInstallTask : BaseModpackInstallTask
	{
		private readonly FileInfo _source;
		private readonly ILogger _logger;
		private readonly IModpackInstanceRepository _modpackInstanceRepository;
		private readonly IModpackInstallTaskFactory _modpackInstallTaskFactory;

		/// <summary>
		/// Starts as a fresh temp folder, and FindExportedFolder may replace it with the single
		/// folder inside. The manifest lookup and cleanup use the current value.
		/// </summary>
		private DirectoryInfo _tempFolder;
		private ModpackInstance _instance;
		private ModpackInstanceManifestModel _manifest;

		public delegate ImportModpackInstallTask Factory(string fileName);

		public ImportModpackInstallTask(ILogger logger,
										IModpackInstanceRepository modpackInstanceRepository,
										IModpackInstallTaskFactory modpackInstallTaskFactory,
										string fileName) : base(null)
		{
			_logger = logger;
			_modpackInstanceRepository = modpackInstanceRepository;
			_source = new FileInfo(fileName);
			_tempFolder = new DirectoryInfo(Utility.GetNextTempFolder());
			_modpackInstallTaskFactory = modpackInstallTaskFactory;
		}

		public override async Task<object> RunAsync()
		{
			try
			{
				// Subscribed on the root task, so the completion log line fires when the whole
				// task tree finishes.
				RootInstallTask.Completed += OnCompleted;

				Logger.Info("Starting import of modpack at " + _source.FullName);

				await UnzipFileAsync();
				FindExportedFolder();
				await InstallProfileAsync();

				_modpackInstanceRepository.AddModpack(_instance);

				return _instance;
			}
			catch (Exception)
			{
				_logger.Error("An error occured while importing a modpack");
				throw;
			}
			finally
			{
				// Runs on success and failure alike, so the extracted files do not outlive the
				// task.
				await DoCleanupAsync();
			}
		}

		private void OnCompleted(InstallTaskCompletedEventArgs args)
		{
			_logger.Info("Finished importing modpack");
		}

		private async Task UnzipFileAsync()
		{
			try
			{
				await UnzipAsync(_source, _tempFolder);
			}
			catch (Exception ex)
			{
				_logger.Error(ex, "Failed to unzip file");
				throw;
			}
		}

		private void FindExportedFolder()
		{
			var files = _tempFolder.GetFiles();
			// __MACOSX folders are ignored, so archives that carry that resource folder still
			// count as having one top folder.
			var dirs = _tempFolder.GetDirectories().Where(dir => dir.Name != "__MACOSX").ToArray();
			// exported correctly as folder
			if (files.Length == 0 && dirs.Length == 1)
			{
				_tempFolder = dirs[0];
			}
		}

		private async Task InstallProfileAsync()
		{
			try
			{
				var manifestPath = Path.Combine(_tempFolder.FullName, "manifest.json");

				_manifest = Manifest.LoadFile<ModpackInstanceManifestModel>(manifestPath);

				await DoProfileInstallAsync();
			}
			catch (Exception ex)
			{
				_logger.Error(ex, "Failed to import modpack");
				throw;
			}
		}

		private async Task DoProfileInstallAsync()
		{
			// The child task is parented to this task, which ties its status and completion into
			// this import.
			var task = _modpackInstallTaskFactory.CreateModpackInstallTask(
				this,
				_manifest.Name,
				_manifest.Author,
				_manifest.GameVersion,
				_manifest.GameVersionTypeId,
				_manifest.ProfileImagePath,
				_manifest.GameId);

			var result = await RunChildAsync(task);
			_instance = result as ModpackInstance;

			// A missing or non-instance child result becomes an InstallTaskFailedException
			// carrying a FailedUnknown import code.
			if (_instance == null)
			{
				var exception = new Exception("Could not create modpack instance");
				var eventArgs = new ImportModpackCompletedEventArgs(null, ModpackImportCode.FailedUnknown);
				throw new InstallTaskFailedException(exception, eventArgs);
			}

			Logger.Info("Profile created at " + _instance.InstallPath);
		}

		private async Task DoCleanupAsync()
		{
			// Skipped when the folder was never created or is already gone, so cleanup does not
			// try to delete a missing path.
			if (_tempFolder == null || !Directory.Exists(_tempFolder.FullName))
			{
				return;
			}

			SetStatus(L.Addon_InstallTask_Status_DeletingTempFolder, "Deleting temp folder...");
			await DeleteFolderAsync(_tempFolder, softDelete: true);
		}
	}
}
