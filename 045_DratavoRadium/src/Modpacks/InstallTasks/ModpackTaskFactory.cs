using Dratavo.Domain.IO;
using Dratavo.Domain.Modpacks;
using Dratavo.Domain.Modpacks.Projects;
using Dratavo.Domain.Operation;
using Dratavo.Radium.InstallManagement;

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

		private readonly IModpackInstanceRepository _modpackInstanceRepository;

		public ModpackTaskFactory(InstallProjectsToModpackTask.Factory installProjectsToModpackTask, DeleteModpackInstallTask.Factory deleteModpackInstallTaskFactory, IModpackInstanceRepository modpackInstanceRepository, IFileSystemService fileSystemService)
		{
			_installProjectsToModpackTaskFactory = installProjectsToModpackTask;
			_deleteModpackInstallTaskFactory = deleteModpackInstallTaskFactory;
			_modpackInstanceRepository = modpackInstanceRepository;
		}

		public IInstallTask CreateInstallProjectsToModpackTask(IInstallTask parentInstallTask, string operationId, ModpackInstance modpackInstance, ProjectToIntallInfo[] projectsToInstall, bool progressOnly = false)
		{
			// Reporting is always blocked here. Callers can choose only progressOnly.
			return _installProjectsToModpackTaskFactory(parentInstallTask, operationId, modpackInstance, projectsToInstall, ProgressReportType.None, progressOnly);
		}

		public IInstallTask DeleteModpackTask(IInstallTask parentInstallTask, string modpackId, string operationId)
		{
			return _deleteModpackInstallTaskFactory(parentInstallTask, modpackId, operationId);
		}
	}
}
