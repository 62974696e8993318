/*
 * Maps each create call onto one injected delegate and passes the caller's arguments through in
 * the same order. The project call is the exception: it wraps the project before passing it on.
 * The class keeps no state beyond the five delegates, which the constructor sets once, so every
 * create call is a single delegate call.
 */
using Dratavo.Domain;
using Dratavo.Domain.Games;
using Dratavo.Domain.Operation;
using Dratavo.Domain.Projects;

namespace Dratavo.Radium.InstallManagement
{
	/// <summary>
	/// Hands out install tasks through Autofac delegate factories, so each task gets its
	/// dependencies from the container while callers pass only the runtime arguments.
	/// </summary>
	internal class InstallTaskFactory : IInstallTaskFactory
	{
		/// <summary>
		/// One delegate per task type. The delegate signatures fix which runtime arguments each
		/// task receives, and the create methods below forward exactly those.
		/// </summary>
		private readonly DeleteFilesInstallTask.Factory _deleteFilesInstallTaskFactory;
		private readonly AddOnInstallTask.Factory _addonInstallTaskFactory;
		private readonly ProjectPrerequisitesInstallTask.Factory _projectPrerequisitesInstallTaskFactory;
		private readonly ProjectInstallTask.Factory _projectInstallTaskFactory;
		private readonly GamePrerequisitesInstallTask.Factory _gamePrerequisitesInstallTaskFactory;

		public InstallTaskFactory(DeleteFilesInstallTask.Factory deleteFilesInstallTaskFactory, AddOnInstallTask.Factory addonInstallTaskFactory, ProjectPrerequisitesInstallTask.Factory projectPrerequisitesInstallTaskFactory, ProjectInstallTask.Factory projectInstallTaskFactory, GamePrerequisitesInstallTask.Factory gamePrerequisitesInstallTaskFactory)
		{
			this._deleteFilesInstallTaskFactory = deleteFilesInstallTaskFactory;
			this._addonInstallTaskFactory = addonInstallTaskFactory;
			this._projectPrerequisitesInstallTaskFactory = projectPrerequisitesInstallTaskFactory;
			this._projectInstallTaskFactory = projectInstallTaskFactory;
			this._gamePrerequisitesInstallTaskFactory = gamePrerequisitesInstallTaskFactory;
		}

		/// <summary>
		/// The game id and guid are forwarded unchanged and in this order, so the delegate's
		/// parameter order must match.
		/// </summary>
		public IInstallTask CreateGamePrerequisitesInstallTask(IInstallTask parentInstallTask, GameId gameId, string guid)
		{
			return _gamePrerequisitesInstallTaskFactory(parentInstallTask, gameId, guid);
		}

		public IInstallTask CreateProjectPrerequisitesInstallTask(IInstallTask parentInstallTask, GameId gameId, string gameInstanceId, int projectId)
		{
			return _projectPrerequisitesInstallTaskFactory(parentInstallTask, gameId, gameInstanceId, projectId);
		}

		/// <summary>
		/// isLocked defaults to false and isEnabled to true. parentModpackProjectId may be null and
		/// is passed on as is.
		/// </summary>
		public IInstallTask CreateProjectInstallTask(IInstallTask parentInstallTask, Project project, string modpackId, int projectId, int fileId, int? parentModpackProjectId, bool isLocked = false, bool isEnabled = true)
		{
			// Wraps the project in a ProjectAdapter before handing it to the project install task.
			return _projectInstallTaskFactory(parentInstallTask, new ProjectAdapter(project), modpackId, projectId, fileId, parentModpackProjectId, isLocked, isEnabled);
		}

		public IInstallTask CreateAddOnInstallTask(IInstallTask parentInstallTask, ProjectVersionInstallRequest projectVersionInstallRequest)
		{
			return _addonInstallTaskFactory(parentInstallTask, projectVersionInstallRequest);
		}

		/// <summary>
		/// Nulls and defaults given here are forwarded unchanged. Whatever a null format or a null
		/// reportsStatus means is decided by the delete task, not by this factory.
		/// </summary>
		public IInstallTask CreateDeleteFilesInstallTask(IInstallTask rootInstallTask, System.IO.FileInfo[] files, string singleStatusMessageFormat = null, string multipleStatusMessageFormat = null, bool ignoreCancellation = false, ProgressReportType? reportsStatus = null)
		{
			return _deleteFilesInstallTaskFactory(rootInstallTask, files, singleStatusMessageFormat, multipleStatusMessageFormat, ignoreCancellation, reportsStatus);
		}
	}
}
