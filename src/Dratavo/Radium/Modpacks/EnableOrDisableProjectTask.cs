/*
 * Runs one enable-or-disable change for a single project in a modpack as an install task, and puts
 * off saving the modpack instance repository until the root task finishes. The constructor hooks
 * the root task's Completed event. RunAsync picks the project enabler for the game and applies the
 * change. The repository is written to disk only if the root task later completes with the
 * Successful reason.
 */
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Autofac.Features.Indexed;
using Dratavo.Domain.Modpacks.Projects;
using Dratavo.Logging;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Modpacks.Projects;

namespace Dratavo.Radium.Modpacks
{
    internal class EnableOrDisableProjectTask : BaseInstallTask
    {
        private readonly ILogger _logger;
        private readonly IProjectEnablerFactory _projectEnablerFactory;
        private readonly Domain.Modpacks.IModpackInstanceRepository _modpackInstanceRepository;
        private readonly int _gameId;
        private readonly string _modpackId;
        private readonly int _projectId;
        private readonly bool _enabled;

        /// <summary>
        /// Autofac delegate factory: callers give these runtime values, and the container supplies
        /// the logger, enabler factory and repository to the constructor.
        /// </summary>
        public delegate EnableOrDisableProjectTask Factory(IInstallTask parentInstallTask, int gameId, string modpackId, int projectId, bool enabled);

        public EnableOrDisableProjectTask(IInstallTask parentInstallTask,
                        ILogger logger,
                        IProjectEnablerFactory projectEnablerFactory,
                        Domain.Modpacks.IModpackInstanceRepository modpackInstanceRepository,
                        int gameId,
                        string modpackId,
                        int projectId,
                        bool enabled) : base(parentInstallTask)
        {
            _logger = logger;
            _projectEnablerFactory = projectEnablerFactory;
            _modpackInstanceRepository = modpackInstanceRepository;
            _gameId = gameId;
            _modpackId = modpackId;
            _projectId = projectId;
            _enabled = enabled;

            // Save changes on completion if parent process handles ending after completion
            RootInstallTask.Completed += RootInstallTaskOnCompleted;
        }

        #region BaseInstallTask

        public override Task<object> RunAsync()
        {
            _logger.Info($"Enable project {_projectId} for modpack {_modpackId}: {_enabled}");

            // If the factory returns null for this game, the null-conditional call skips the
            // change and the task still returns normally.
            var projectEnabler = _projectEnablerFactory.Create((Domain.Games.GameId) _gameId);
            projectEnabler?.EnableOrDisable(_modpackId, _projectId, _enabled);

            // Finishes synchronously with a null result, because the save happens only in the
            // completion handler.
            return Task.FromResult<object>(null);
        }

        #endregion

        /// <summary>
        /// For any completion reason other than Successful, nothing is written to disk.
        /// </summary>
        private void RootInstallTaskOnCompleted(InstallTaskCompletedEventArgs args)
        {
            if (args.Reason == InstallTaskCompletionReason.Successful)
            {
                // The completion result is set on the token before the repository is saved.
                Token.CompletionResult = InstallTaskCompletionReason.Successful;
                _modpackInstanceRepository.SaveToDisk();
            }
        }

    }
}
