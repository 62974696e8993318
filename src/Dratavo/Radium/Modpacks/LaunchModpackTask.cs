/*
 * Runs one modpack launch as an install task. It looks up the game instance, runs a child task
 * that installs the modpack's prerequisites, asks a per-game launcher to start the modpack from
 * the instance's install path, and then publishes a completion event. The prerequisites step is
 * awaited before the launcher is created, so the launch never starts ahead of it.
 */
using Dratavo.FenlaLia.Localization;
using Dratavo.Domain.Events;
using Dratavo.Domain.Events.Modpacks;
using Dratavo.Domain.Games;
using Dratavo.Domain.Modpacks;
using Dratavo.Domain.Modpacks.Launch;
using Dratavo.Radium.Games.Instance;
using Dratavo.Logging;
using System;
using System.Threading.Tasks;
using Dratavo.Radium.InstallManagement;

namespace Dratavo.Radium.Modpacks
{
  /// <summary>
  /// Represents the launch of a single modpack
  /// </summary>
  public class LaunchModpackTask : BaseInstallTask
  {
    /// <summary>
    /// The three parameters mirror the constructor's non-service arguments, so a container can
    /// supply the services while callers pass only the parent task and the two ids.
    /// </summary>
    public delegate LaunchModpackTask Factory(IInstallTask parentInstallTask, string modpackId, string gameInstanceId);

    private readonly ILogger _logger;
    private readonly IModpackLauncherFactory _modpackLauncherFactory;
    private readonly IGameInstanceRepository _gameInstanceRepository;
    private readonly IEventBusService _eventBusService;
    private readonly IInstallTaskFactory _installTaskFactory;
    private readonly IModpackInstanceRepository _modpackInstanceRepository;

    private readonly string _modpackId;
    private readonly string _gameInstanceId;

    public LaunchModpackTask(IInstallTask parentInstallTask, ILogger logger, IModpackLauncherFactory modpackLauncherFactory, IGameInstanceRepository gameInstanceRepository, IEventBusService eventBusService, IInstallTaskFactory installTaskFactory, IModpackInstanceRepository modpackInstanceRepository, string modpackId, string gameInstanceId)
        : base(parentInstallTask)
    {
      this._logger = logger;
      this._modpackLauncherFactory = modpackLauncherFactory;
      this._gameInstanceRepository = gameInstanceRepository;
      this._eventBusService = eventBusService;
      this._installTaskFactory = installTaskFactory;
      this._modpackInstanceRepository = modpackInstanceRepository;
      this._modpackId = modpackId;
      this._gameInstanceId = gameInstanceId;
    }

    protected override async Task<Object> OnRunAsync()
    {
      this._logger.Info($"Launching modpack {this._modpackId}");

      this.SetStatus(InstallTaskStatus.InstallingPrerequisites, Dratavo_Radium_Localization_L.Addon_InstallTask_Status_FindingLatest, "Installing Prerequisites...");

      var gameInstance = this._gameInstanceRepository.Get(this._gameInstanceId);

      // install modpack prerequisites
      var installPrerequisites = this._installTaskFactory.CreateProjectPrerequisitesInstallTask(this, (GameId)gameInstance.GameTypeID, gameInstance.Guid.ToString(),
        this._modpackInstanceRepository.TryGet(this._modpackId, out var modpack) ? modpack.ProjectId : 0);
      // If the modpack id is not in the repository, the prerequisites task is given project id 0
      // instead of the call failing. The task is awaited as a child, so it runs under this task
      // before anything is launched.
      await this.RunChildAsync(installPrerequisites);

      var modpackLauncher = this._modpackLauncherFactory.Create((GameId)gameInstance.GameTypeID);
      // A game with no launcher gets no launch call, but the completion event below is still
      // published.
      if (modpackLauncher != null)
      {
        modpackLauncher.Launch(this._modpackId, gameInstance.InstallPath);
      }

      await this._eventBusService.Publish(new LaunchModpackCompletedEvent(this._modpackId));

      return Task.FromResult((Object)null);
    }
  }
}
