/*
 * Enables or disables a Minecraft mod by renaming its files to or from a .disabled suffix, then
 * updates the instance's paths, on-disk name and enabled flag and publishes a
 * ModInstanceChangedEvent. When the instance has no recorded paths, they are rebuilt from its mod
 * folder and on-disk name before any rename.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Dratavo.Domain.Events;
using Dratavo.Domain.Events.Projects;
using Dratavo.Domain.Games;
using Dratavo.Domain.IO;
using Dratavo.Domain.Modpacks.Projects;
using Dratavo.Domain.Projects;
using Dratavo.Logging;
using Dratavo.Radium.Addons;

namespace Dratavo.Games.Minecraft.Modpack
{
	public class ProjectEnabler : IConcreteProjectEnabler
	{
		private readonly ILogger _logger;
		private readonly IEventBusService _eventBusService;
		private readonly IFileSystemService _fileSystemService;

		public GameId GameId => GameId.Minecraft;

		public ProjectEnabler(ILogger logger, IEventBusService eventBusService, IFileSystemService fileSystemService)
		{
			_logger = logger;
			_eventBusService = eventBusService;
			_fileSystemService = fileSystemService;
		}

		public void ChangeProjectActiveState(IProjectInstance projectInstance, bool enable, string modpackId, string modsDirectory)
		{
			var modInstance = projectInstance as AddonInstance;

			if(modInstance.FilePaths.Length == 0)
			{
				var filePath = Path.Combine(modInstance.ModFolderDir.FullName, modInstance.FileNameOnDisk);
				if (File.Exists(filePath))
				{
					modInstance.SetFilePaths([filePath]);
				}

				var disabledFilePath = Path.Combine(modInstance.ModFolderDir.FullName, modInstance.FileNameOnDisk);
				if (File.Exists(disabledFilePath))
				{
					modInstance.SetFilePaths([disabledFilePath]);
				}

				// perform final check on mod file paths
				if (modInstance.FilePaths.Length == 0)
				{
					_logger.Error($"Project: {modInstance.InstanceID} does not have FilePaths");
					throw new Exception($"Project: {modInstance.InstanceID} does not have FilePaths");

				}
			}


			var paths = new List<string>();

			// Directories are kept as they are; only plain files are renamed.
			foreach (var file in modInstance.FilePaths)
			{
				if (Directory.Exists(file))
				{
					paths.Add(file);
				}
				else
				{
					var updatedFile = ToggleFileActiveState(file, enable);
					paths.Add(updatedFile);
				}
			}

			// Any .disabled is stripped first so the suffix never stacks: mod.jar.disabled becomes
			// mod.jar on enable and stays mod.jar.disabled on disable.
			var fileNameOnDisk = modInstance.FileNameOnDisk.Replace(".disabled", string.Empty);
			modInstance.FileNameOnDisk = enable ? fileNameOnDisk : $"{fileNameOnDisk}.disabled";
			modInstance.SetFilePaths(paths);
			modInstance.SetIsEnabled(enable);
			// Published with the UpdateIsEnabled reason only after the instance state is updated.
			_eventBusService.Publish(new ModInstanceChangedEvent(modInstance, new[] { InstalledModChangedReason.UpdateIsEnabled }), CancellationToken.None);
		}

		/// <summary>
		/// Returns the path the file should end up at; if that path already exists nothing is
		/// renamed, so calling it twice with the same flag does nothing the second time.
		/// </summary>
		private string ToggleFileActiveState(string file, bool enable)
		{
			var directory = Path.GetDirectoryName(file) ?? String.Empty;
			
			// Example: mods/a.jar.disabled with enable true gives desired mods/a.jar and current
			// mods/a.jar.disabled.
			var fileNameOnly = Path.GetFileName(file).Replace(".disabled", string.Empty);
			var disabledFileName = fileNameOnly + ".disabled";

			var desiredFilePath = enable ? Path.Combine(directory, fileNameOnly) : Path.Combine(directory, disabledFileName);
			if (File.Exists(desiredFilePath))
			{
				return desiredFilePath;
			}

			var currentFilePath = enable ? Path.Combine(directory, disabledFileName) : Path.Combine(directory, fileNameOnly);
			// Neither name existing is an error; the messages carry the path as passed in.
			if (!File.Exists(currentFilePath))
			{
				_logger.Error("File '" + file + "' does not exist in path '" + directory + "'.");
				throw new Exception("File '" + file + "' does not exist.");
			}

			try
			{
				_fileSystemService.Rename(currentFilePath, desiredFilePath);
			}
			catch(Exception ex)
			{
				// The rethrow stops the caller before it updates the instance, though files
				// renamed earlier in its loop stay renamed.
				_logger.Error(ex, $"Failed to rename file from '{file}' to '{desiredFilePath}'.");
				throw;
			}

			return desiredFilePath;
		}
	}
}
