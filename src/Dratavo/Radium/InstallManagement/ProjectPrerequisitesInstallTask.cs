/*
 * An install step, run as a child of a parent install task, that installs a project's
 * prerequisites for one game instance through the prerequisites service.
 */
using System;
using System.Threading.Tasks;

using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Prerequisites;
using Dratavo.Domain.Operation;
using Dratavo.Logging;

using static System.FormattableString;

namespace Dratavo.Radium.InstallManagement
{
    public class ProjectPrerequisitesInstallTask : BaseInstallTask
    {
        /// <summary>
        /// The factory signature matches the constructor's last four parameters, so the logger and
        /// service are supplied separately.
        /// </summary>
        public delegate ProjectPrerequisitesInstallTask Factory(
            IInstallTask parentInstallTask,
            GameId gameId, string gameInstanceId, int projectId);

        private readonly GameId _gameId;
        private readonly string _gameInstanceId;
        private readonly int _projectId;

        private readonly ILogger _logger;
        private readonly IProjectPrerequisitesService _projectPrerequisitesService;

        public ProjectPrerequisitesInstallTask(ILogger logger, IProjectPrerequisitesService projectPrerequisiteService, 
            IInstallTask parentInstallTask, GameId gameId, string gameInstanceId, int projectId) : base(parentInstallTask)
        {
            _logger = logger;
            _projectPrerequisitesService = projectPrerequisiteService;
            _gameId = gameId;
            _gameInstanceId = gameInstanceId;
            _projectId = projectId;
        }

        protected override async Task<object> OnRunAsync()
        {
            try
            {
                // The task finishes only after the whole prerequisite install completes.
                await _projectPrerequisitesService.InstallPrerequisites(_gameInstanceId, _gameId, _projectId);

                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                // Only the exception message is logged; the bare throw then rethrows the original
                // exception with its stack trace.
                _logger.Error("An error occured while trying to run GamePrerequisitesInstallTask. Error: " + ex.Message);
                throw;
            }
        }
    }
}
