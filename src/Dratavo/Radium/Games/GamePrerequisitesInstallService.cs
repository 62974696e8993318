/*
 * Queues a game-prerequisites install task and reacts to how it finishes. InstallGamePrerequisites
 * builds the task through the factory, enqueues it on the install task manager taken from the
 * provider, and attaches a completion handler. On a Successful completion the handler publishes a
 * GamePrerequisitesInstallCompletedEvent for the game; any other reason is only logged.
 */
using System.Threading;
using Dratavo.Domain.Events;
using Dratavo.Domain.Events.GamePrerequisites;
using Dratavo.Domain.Games.Prerequisites;
using Dratavo.Logging;
using Dratavo.Radium.InstallManagement;

namespace Dratavo.Radium.Games
{
    class GamePrerequisitesInstallService : IGamePrerequisitesInstallService
    {
        private readonly ILogger _logger;
        private readonly IInstallTaskFactory _installTaskFactory;
        private readonly InstallTaskManager _installTaskManager;
        private readonly IEventBusService _eventBusService;

        public GamePrerequisitesInstallService(ILogger logger, IInstallTaskManagerProvider installTaskProvider, IInstallTaskFactory installTaskFactory, IEventBusService eventBusService)
        {
            _logger = logger;
            _installTaskFactory = installTaskFactory;
            // Prerequisite tasks go into the manager that the provider exposes as
            // AddonInstallTaskManager, not into a separate one.
            _installTaskManager = installTaskProvider.AddonInstallTaskManager;
            _eventBusService = eventBusService;
        }

        public void InstallGamePrerequisites(string guid, Domain.Games.GameId gameId)
        {
            // No parent task is passed. The guid is handed through unchanged to the task.
            IInstallTask installTask = _installTaskFactory.CreateGamePrerequisitesInstallTask(null, gameId, guid);
            _installTaskManager.Enqueue(installTask);

            installTask.Completed += (args) =>
            {
                // Only OperationCompletionReason.Successful publishes the event. Every other
                // reason is logged at Info level, and nothing else is raised.
                if (args.Reason == Domain.Projects.Operation.OperationCompletionReason.Successful)
                {
                    // A new CancellationToken() is the default token, which can never be
                    // cancelled, so publishing cannot be aborted from here.
                    _eventBusService.Publish(new GamePrerequisitesInstallCompletedEvent(gameId), new CancellationToken());
                }
                else
                {
                    _logger.Info($"Game prerequisites installation failed, reason: {args.Reason}");
                }
            };
        }
        
    }
}
