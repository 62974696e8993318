/*
 * Creates modpack install, delete, export and import tasks by passing each call's arguments to the
 * injected delegate for that task type. Apart from the install-projects method, which fixes the
 * reporting type, no method checks or changes its arguments. Tasks are only built here; running
 * them is left to the caller.
 */
using System.Collections.Generic;
using Dratavo.Domain.Games;
using Dratavo.Domain.IO;
using Dratavo.Domain.Modpacks;
using Dratavo.Domain.Modpacks.Export;
using Dratavo.Domain.Modpacks.Projects;
using Dratavo.Domain.Operation;
using Dratavo.Domain.Projects;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Modpacks.Import;

namespace Dratavo.Radium.Modpacks.InstallTasks
{
	/// <summary>
	/// Wraps the Autofac-generated delegates. The repository and file system arguments are accepted
	/// but never used to build tasks.
	/// </summary>
	internal class ModpackTaskFactory : IModpackTaskFactory
	{
		private readonly InstallProjectsToModpackTask.Factory _installProjectsToModpackTaskFactory;

		private readonly DeleteModpackInstallTask.Factory _deleteModpackInstallTaskFactory;

		private readonly ExportModpackTask.Factory _exportModpackTaskFactory;

		private readonly InstallModpackTask.Factory _installModpackTaskFactory;

		private readonly ImportModpackTask.Factory _importModpackTaskFactory;

		private readonly IModpackInstanceRepository _modpackInstanceRepository;

		public ModpackTaskFactory(InstallProjectsToModpackTask.Factory installProjectsToModpackTask, DeleteModpackInstallTask.Factory deleteModpackInstallTaskFactory, ExportModpackTask.Factory exportModpackTaskFactory, InstallModpackTask.Factory installModpackTaskFactory, ImportModpackTask.Factory importModpackTaskFactory, IModpackInstanceRepository modpackInstanceRepository, IFileSystemService fileSystemService)
		{
			_installModpackTaskFactory = installModpackTaskFactory;
			_importModpackTaskFactory = importModpackTaskFactory;
			_installProjectsToModpackTaskFactory = installProjectsToModpackTask;
			_deleteModpackInstallTaskFactory = deleteModpackInstallTaskFactory;
			_exportModpackTaskFactory = exportModpackTaskFactory;
			_modpackInstanceRepository = modpackInstanceRepository;
		}

		public IInstallTask CreateInstallProjectsToModpackTask(IInstallTask parentInstallTask, string operationId, ModpackInstance modpackInstance, ProjectToIntallInfo[] projectsToInstall, bool progressOnly = false)
		{
			// Reporting is always blocked here. Callers can choose only progressOnly.
			return _installProjectsToModpackTaskFactory(parentInstallTask, operationId, modpackInstance, projectsToInstall, ProgressReportType.None, progressOnly);
		}

		/// <summary>
		/// The parent is passed on as the delete task's rootTask. The delete task's constructor
		/// looks up the modpack id and throws InvalidDataException if it is missing, so this call
		/// can throw before the task ever runs.
		/// </summary>
		public IInstallTask DeleteModpackTask(IInstallTask parentInstallTask, string modpackId, string operationId)
		{
			return _deleteModpackInstallTaskFactory(parentInstallTask, modpackId, operationId);
		}

		/// <summary>
		/// The arguments go through in the same order. The defaults here (no recommended RAM, jars
		/// not excluded from overrides, null operation id) are the values the task receives. It
		/// returns the concrete ExportModpackTask rather than IInstallTask.
		/// </summary>
		public ExportModpackTask CreateExportModpackTask(string installPath, GameId gameId, IEnumerable<IProjectInstance> projects, string instanceId, ExportModpackSelectionItem selectionRoot, string exportPath, string profileName, string packageVersion, string imagePath, int? recommendedRam = null, bool excludeJarsFromOverrides = false, string operationId = null)
		{
			return _exportModpackTaskFactory(installPath, gameId, projects, instanceId, selectionRoot, exportPath, profileName, packageVersion, imagePath, recommendedRam, excludeJarsFromOverrides, operationId);
		}

		/// <summary>
		/// Unlike the install-projects and delete methods, this one takes no parent task, so the
		/// delegate receives only the project id, file id and operation id.
		/// </summary>
		public IInstallTask CreateInstallModpackTask(int projectId, int fileId, string operationId)
		{
			return _installModpackTaskFactory(projectId, fileId, operationId);
		}

		public IInstallTask CreateImportModpackTask(IConcreteModpacksImportService strategy, string sourceZipPath, bool deleteSource, IReadOnlyList<string> excludedFiles)
		{
			return _importModpackTaskFactory(strategy, sourceZipPath, deleteSource, excludedFiles);
		}
	}
}
