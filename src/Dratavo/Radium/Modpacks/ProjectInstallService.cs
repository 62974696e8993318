/*
 * Starts installing one project into a project collection by building an install task and queueing
 * it on the addon install task manager. The task is returned at once so callers can watch it. On
 * successful completion, a ProjectInstallationCompletedEvent carrying the installed instance is
 * published; any other outcome is only logged.
 */
using Dratavo.Domain.Events;
using Dratavo.Domain.Events.Projects;
using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Instance;
using Dratavo.Domain.Modpacks;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Operation;
using Dratavo.Logging;
using Dratavo.Radium.Games.Instance;
using Dratavo.Radium.InstallManagement;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Dratavo.Radium.Modpacks
{
  public class ProjectInstallService : IProjectInstallService
  {
    #region Private Members

    private readonly ILogger _logger;
    private readonly IModpackInstanceRepository _modpackInstanceRepository;
    private readonly IProjectRepository _projectRepository;
    private readonly IInstallTaskFactory _installTaskFactory;
    private readonly IEventBusService _eventBusService;
    private readonly InstallTaskManager _installTaskManager;

    #endregion

    public ProjectInstallService(ILogger logger, IModpackInstanceRepository modpackInstanceRepository, IProjectRepository projectRepository, IInstallTaskFactory installTaskFactory, IEventBusService eventBusService, IInstallTaskManagerProvider installTaskProvider)
    {
      this._logger = logger;
      this._modpackInstanceRepository = modpackInstanceRepository;
      this._projectRepository = projectRepository;
      this._installTaskFactory = installTaskFactory;
      this._eventBusService = eventBusService;
      // Only the addon manager is kept, so every project install from this service shares that
      // queue.
      this._installTaskManager = installTaskProvider.AddonInstallTaskManager;
    }

    public async Task<IInstallTask> InstallProjectAsync(String projectCollectionId, Int32 projectId, Int32 fileId, InstallSource installSource = InstallSource.Default)
    {
      // Zero and negative ids are rejected before any lookup; fileId is not checked here.
      if (projectId <= 0)
      {
        throw new ArgumentOutOfRangeException("invalid projectID");
      }

      var project = await this._projectRepository.GetProjectByIdAsync(projectId, true);

      // A null result aborts with InvalidOperationException before any task exists.
      if (project == null)
      {
        throw new InvalidOperationException($"Unable to retrieve project {projectId} from database");
      }

      var installTask = this._installTaskFactory.CreateProjectInstallTask(null, project, projectCollectionId, projectId, fileId, null);
      // The handler is attached before the task is queued, so it is in place however quickly the
      // task finishes. On success the result is cast to ProjectInstallCompletedEventArgs, so the
      // task must report its result in that type.
      installTask.Completed += (args) =>
      {
        if (args.Reason == OperationCompletionReason.Successful)
        {
          ProjectInstance projectInstance = ((ProjectInstallCompletedEventArgs)args.Result).ProjectInstance;
          this._eventBusService.Publish(new ProjectInstallationCompletedEvent(projectInstance));
        }
        else
        {
          this._logger.Info($"Game prerequisites installation failed, reason: {args.Reason}");
        }
      };

      this._installTaskManager.Enqueue(installTask);
      return installTask;
    }
  }
}
