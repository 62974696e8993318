/*
 * Hands out the modpack install, import, export and delete tasks by forwarding each call to an
 * injected factory delegate, so callers depend on the interface rather than on the task
 * constructors. No method adds logic, and arguments pass through unchanged, including the optional
 * status reporting mode.
 */
using Dratavo.Domain.Modpacks;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Modpacks.Models;

namespace Dratavo.Radium.Modpacks.InstallTasks
{
	internal class ModpackInstallTaskFactory : IModpackInstallTaskFactory
	{
		/// <summary>
		/// Each delegate takes only the per-call arguments; the services each task needs are not
		/// passed through this class.
		/// </summary>
		private readonly ModpackInstallTask.Factory _modpackInstallTaskFactory;
		private readonly ImportModpackInstallTask.Factory _importModpackInstallTaskFactory;
		private readonly ExportModpackInstallTask.Factory _exportModpackInstallTaskFactory;
		private readonly DeleteModpackInstallTask.Factory _deleteModpackInstallTaskFactory;

		public ModpackInstallTaskFactory(ModpackInstallTask.Factory modpackInstallTaskFactory,
											ImportModpackInstallTask.Factory importModpackInstallTaskFactory,
											ExportModpackInstallTask.Factory exportModpackInstallTaskFactory,
											DeleteModpackInstallTask.Factory deleteModpackInstallTaskFactory)
		{
			_modpackInstallTaskFactory = modpackInstallTaskFactory;
			_importModpackInstallTaskFactory = importModpackInstallTaskFactory;
			_exportModpackInstallTaskFactory = exportModpackInstallTaskFactory;
			_deleteModpackInstallTaskFactory = deleteModpackInstallTaskFactory;
		}

		/// <summary>
		/// The game id arrives as an int and is handed as is to the task delegate.
		/// </summary>
		public ModpackInstallTask CreateModpackInstallTask(
			IInstallTask parentInstallTask,
			string requestedProfileName,
			string author,
			string gameVersion,
			int gameVersionTypeId,
			string profileImagePath,
			int gameID,
			InstallTaskReportsStatusType reportsStatus = InstallTaskReportsStatusType.Always)
		{
			return _modpackInstallTaskFactory(
				parentInstallTask,
				requestedProfileName,
				author,
				gameVersion,
				gameVersionTypeId,
				profileImagePath,
				gameID,
				reportsStatus);
		}

		/// <summary>
		/// Exposes only IInstallTask, so callers run the import through the common task interface.
		/// </summary>
		public IInstallTask CreateImportModpackInstallTask(string fileName)
		{
			return _importModpackInstallTaskFactory(fileName);
		}

		public ExportModpackInstallTask CreateExportModpackInstallTask(
			ModpackInstance instance, 
			ExportModpackSelectionItem selectionRoot, 
			string exportPath, 
			string profileName, 
			string packageVersion)
		{
			return _exportModpackInstallTaskFactory(
				instance, selectionRoot, exportPath, profileName, packageVersion);
		}

		/// <summary>
		/// Builds a delete task under the given parent for the modpack whose id is given as a
		/// string.
		/// </summary>
		public IInstallTask DeleteModpackTask(IInstallTask parentInstallTask, string modpackId)
		{
			return _deleteModpackInstallTaskFactory(
				parentInstallTask, modpackId);
		}
	}
}
