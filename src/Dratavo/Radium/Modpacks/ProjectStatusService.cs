/*
 * Sets the status of one project instance inside a modpack, logs the change and publishes a
 * ProjectInstanceChangedEvent tagged as a modpack instance. The instance is updated before the
 * event goes out, so listeners see the new status.
 */
using Dratavo.Domain.Events;
using Dratavo.Domain.Events.Modpacks;
using Dratavo.Domain.Modpacks;
using Dratavo.Domain.Projects;
using Dratavo.Logging;
using System;

namespace Dratavo.Radium.Modpacks
{
  public class ProjectStatusService : IProjectStatusService
  {
    #region Private Members

    private readonly ILogger _logger;
    private readonly IEventBusService _eventBusService;

    #endregion

    public ProjectStatusService(ILogger logger, IEventBusService eventBusService)
    {
      this._logger = logger;
      this._eventBusService = eventBusService;
    }

    public void ChangeProjectStatus(ProjectInstance instance, String modpackId, ModStatus status)
    {
      this._logger.Info($"Changing status for project {instance.ModID}: {status}");
      instance.SetStatus(status);
      this._eventBusService.Publish(new ProjectInstanceChangedEvent(instance, modpackId, InstanceType.ModpackInstance));
    }
  }
}
