/*
 * Install task that fetches and installs the prerequisites of one game. OnRunAsync asks the
 * prerequisites service for the game's prerequisite project ids. For each id it loads the project
 * and obtains its default file as a local folder through the project file service. It collects
 * those folders and then passes them, with the guid, to the prerequisites service to install. Any
 * exception is logged and rethrown, so the task fails instead of completing quietly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Dratavo.Compression.Zip;
using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Prerequisites;
using Dratavo.Domain.Mods.Files;
using Dratavo.Domain.Mods.Files.Integrity;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Logging;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Mods;

namespace Dratavo.Radium.InstallManagement
{
    /// <summary>
    /// An install task that is used to install a game's prerequistes
    /// </summary>
    public class GamePrerequisitesInstallTask : BaseInstallTask
    {
        /// <summary>
        /// The delegate's parameters match the last three constructor parameters: parent task, game
        /// id and guid. The logger, repository and services are not part of its signature.
        /// </summary>
        public delegate GamePrerequisitesInstallTask Factory(IInstallTask parentInstallTask, GameId gameId, string guid);

        private readonly GameId _gameId;
        private readonly string _guid;

        private readonly IProjectRepository _projectRepository;
        private readonly IProjectFileService _projectFileService;
        private readonly IGamePrerequisitesService _gamePrerequisitesService;
        private readonly ILogger _logger;

        public GamePrerequisitesInstallTask(ILogger logger, IProjectRepository projectRepository, IProjectFileService projectFileService, IGamePrerequisitesService gamePrerequisitesService,
            IInstallTask parentInstallTask, GameId gameId, string guid) : base(parentInstallTask)
        {
            _logger = logger;
            _projectRepository = projectRepository;
            _projectFileService = projectFileService;
            _gamePrerequisitesService = gamePrerequisitesService;
            _gameId = gameId;
            _guid = guid;
        }

        /// <inheritdoc />
        protected override async Task<object> OnRunAsync()
        {
            try
            {
                Dictionary<GameId, string> extractedPrerequisitesFolders = new Dictionary<GameId, string>();

                IEnumerable<int> prerequisiteIds = _gamePrerequisitesService.GetPrerequisites(_gameId);
                foreach (int prerequisiteId in prerequisiteIds)
                {
                    // One line is logged per prerequisite id before its project is loaded, so the
                    // log shows which prerequisite was being handled when a later step throws.
                    _logger.Info($"Found prerequisite: {prerequisiteId} for game {_gameId}");

                    Project addon = await _projectRepository.GetProjectByIdAsync(prerequisiteId, true);

                    // Download, verify and unzip the prerequisite's default file to a temp folder
                    string unzippedFolder = await _projectFileService.GetAsync(new FileQueryArgs(addon, null, addon.DefaultFile, OperationContext));

                    // The key is this task's own _gameId, not the prerequisite id.
                    extractedPrerequisitesFolders.Add(_gameId, unzippedFolder);
                }

                // Installation starts only after every prerequisite has been fetched. If any
                // lookup or download throws, the catch is reached and InstallPrerequisites is
                // never called.
                await _gamePrerequisitesService.InstallPrerequisites(_guid, _gameId, extractedPrerequisitesFolders);

                // The returned object is Task.CompletedTask itself, not a result payload.
                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                Logger.Error($"An error occured while trying to run GamePrerequisitesInstallTask. Error: {e.Message}");
                // The bare throw keeps the original exception and stack trace, so whatever awaits
                // OnRunAsync still sees the failure after it is logged.
                throw;
            }
        }
    }
}
