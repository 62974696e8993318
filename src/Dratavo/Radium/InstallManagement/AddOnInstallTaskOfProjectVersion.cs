/*
 * Runs one project version install and returns the new AddonInstance as the task result.
 * OnRunAsync reads the mod already recorded for the project, resolves the target folder, and
 * obtains and copies a source. It then swaps in a configured mod record and saves the instance.
 * Only a source fetched from the project file service counts as temporary and is removed in the
 * finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Logging;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Games.Instance;

namespace Dratavo.Radium.InstallManagement
{
	/// <summary>
	/// Installs one project file into a game instance: the file is fetched (or taken from the
	/// local path the request names) and unpacked by the project file service, copied into the
	/// project's section folder of the instance (or the request's install path), and recorded as
	/// the instance's installed mod in place of any earlier version.
	/// </summary>
	public class AddOnInstallTask : BaseInstallTask
	{
		/// <summary>
		/// Autofac delegate factories take the two listed arguments from the caller and resolve the
		/// logger, the repository and the file service from the container.
		/// </summary>
		public delegate AddOnInstallTask Factory(IInstallTask parentInstallTask, ProjectVersionInstallRequest request);

		private readonly ILogger _logger;
		private readonly IGameInstanceRepository _gameInstanceRepository;
		private readonly IProjectFileService _projectFileService;
		private readonly ProjectVersionInstallRequest _request;

		public AddOnInstallTask(ILogger logger, IGameInstanceRepository gameInstanceRepository, IProjectFileService projectFileService,
			IInstallTask parentInstallTask, ProjectVersionInstallRequest request)
			: base(parentInstallTask, reportsStatus: request.ReportsStatus)
		{
			_logger = logger;
			_gameInstanceRepository = gameInstanceRepository;
			_projectFileService = projectFileService;
			_request = request ?? throw new ArgumentNullException(nameof(request));
		}

		public ProjectVersionInstallRequest Request => _request;

		/// <summary>
		/// A second request for the same project in the same instance is the same task.
		/// </summary>
		public override bool IsSameAs(IInstallTask installTask)
		{
			// The file is not compared, so a request for file 2 of project 7 matches a running
			// request for file 1 of project 7 in the same instance.
			return installTask is AddOnInstallTask other
				&& other._request.GameInstanceID == _request.GameInstanceID
				&& other._request.Project.ProjectId == _request.Project.ProjectId;
		}

		protected override async Task<object> OnRunAsync()
		{
			IGameInstance gameInstance = _gameInstanceRepository.Get(_request.GameInstanceID);
			Project project = _request.Project.ProjectMetadata;
			ProjectFile file = _request.ProjectFile;
			AddonInstance previous = gameInstance.GetInstalledModByModID(project.Id);

			// The request's own path takes precedence over the section folder. A null from both
			// fails the task before any status is set or any download starts.
			DirectoryInfo target = _request.InstallPath ?? gameInstance.GetAddonInstallPath(project.CategorySection);
			if (target == null)
			{
				throw new InstallTaskFailedException("No install folder", null, $"{gameInstance.Name} has no folder for {project.Name}.");
			}

			SetStatus("Installing " + project.Name);
			string sourceFolder;
			bool isTemporary = _request.LocalFileSpecification == null;
			if (isTemporary)
			{
				// The earlier installed file goes into the query next to the new one. The returned
				// path may be a file or a folder, and the copy step below tells them apart.
				sourceFolder = await _projectFileService.GetAsync(new FileQueryArgs(project, previous?.InstalledFile, file, OperationContext, _request.ParentModpackProjectId));
			}
			else
			{
				sourceFolder = _request.LocalFileSpecification.Path;
			}

			try
			{
				// Cancellation is checked inside the try, so a cancelled run still deletes the
				// fetched source.
				CheckCancellation();
				IEnumerable<string> copiedFiles;
				if (File.Exists(sourceFolder))
				{
					target.Create();
					// When the project file has no FileName, the source keeps its own name, so a
					// source ending in mod.jar lands as mod.jar in the target.
					string destination = Path.Combine(target.FullName, file.FileName ?? Path.GetFileName(sourceFolder));
					File.Copy(sourceFolder, destination, true);
					copiedFiles = new[] { destination };
				}
				else
				{
					copiedFiles = await CopyFolderAsync(new DirectoryInfo(sourceFolder), target, overwrite: true);
				}

				AddonInstance mod = gameInstance.CreateAddonInstance(project.Id, file);
				mod.SetFilePaths(copiedFiles);
				if (_request.InstallDisabled)
				{
					mod.SetIsEnabled(false);
				}
				mod.SetIsLocked(_request.IsLocked);

				// The earlier record is removed only after the copy has succeeded, so a failed
				// copy leaves it registered.
				if (previous != null)
				{
					gameInstance.RemoveInstalledMod(previous);
				}
				gameInstance.AddModInstance(mod);
				gameInstance.SaveToDisk();
				_logger.Info($"Installed {project.Name} file {file.Id} into {gameInstance.Name}");
				return mod;
			}
			finally
			{
				// Directory.Exists is false for a file path, so this step removes only a folder
				// source.
				if (isTemporary && sourceFolder != null && Directory.Exists(sourceFolder))
				{
					await DeleteFolderAsync(new DirectoryInfo(sourceFolder), ignoreCancellation: true, ignoreExceptions: true);
				}
			}
		}
	}
}
