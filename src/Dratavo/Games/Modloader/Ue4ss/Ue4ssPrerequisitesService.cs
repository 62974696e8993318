/*
 * Decides whether a project needs UE4SS and installs it for that project's game instance.
 * InstallPrerequisites looks up the game instance by guid and then the project by id. It stops
 * with an info log if either is missing or if the project's category is not in the configured
 * list. Otherwise it builds the target folder from the instance's install path and the configured
 * sub path, then calls InstallAsync with the stored layout and download URL. Any exception is
 * logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Prerequisites;
using Dratavo.Domain.Projects;
using Dratavo.Logging;
using Dratavo.Radium.Games.Instance;

 namespace Dratavo.Games.Modloader.Ue4ss
 {
    public class Ue4ssPrerequisitesService : IConcreteProjectPrerequisitesService
    {
        public GameId GameId { get; }

        public IEnumerable<int> GamePrerequisites { get; set; } = Array.Empty<int>();

        private readonly ILogger _logger;
        private readonly IGameInstanceRepository _gameInstanceRepository;
        private readonly IProjectRepository _projectRepository;
        private readonly IUE4SSManagementService _uE4SSManagementService;
        /// <summary>
        /// Joined to the game instance's install path to form the folder that InstallAsync treats
        /// as the target.
        /// </summary>
        private readonly string _gameRootSubPath;
        private readonly Ue4ssLayout _ue4ssLayout;
        private readonly IReadOnlyCollection<int> _ue4ssCategoryClassIds;
        /// <summary>
        /// Stays null with the first constructor, so InstallAsync then falls back to its built-in
        /// download URL.
        /// </summary>
        private readonly string _downloadUrl;

        public Ue4ssPrerequisitesService(ILogger                         logger, IGameInstanceRepository gameInstanceRepository,
                                         IProjectRepository              projectRepository,
                                         IUE4SSManagementService         uE4SSManagementService,
                                         GameId                         gameId, string gameRootSubPath,
                                         Ue4ssLayout                     ue4ssLayout,
                                         int                             ue4ssCategoryClassId)
        {
            _logger                 = logger;
            _gameInstanceRepository = gameInstanceRepository;
            _projectRepository      = projectRepository;
            _uE4SSManagementService = uE4SSManagementService;
            GameId                  = gameId;
            _gameRootSubPath        = gameRootSubPath;
            _ue4ssLayout            = ue4ssLayout;
            _ue4ssCategoryClassIds  = new[] { ue4ssCategoryClassId };
        }

        /// <summary>
        /// Installs UE4SS, from the options' download when they name one, for projects of the
        /// categories that the options say need it.
        /// </summary>
        public Ue4ssPrerequisitesService(ILogger logger, IGameInstanceRepository gameInstanceRepository,
                                         IProjectRepository projectRepository,
                                         IUE4SSManagementService uE4SSManagementService,
                                         Ue4ssGameOptions options)
            : this(logger, gameInstanceRepository, projectRepository, uE4SSManagementService,
                   options.GameId, options.Ue4ssRoot, options.Layout, 0)
        {
            // Replaces the single id list built from the 0 passed to the other constructor.
            _ue4ssCategoryClassIds = options.NeedsUe4ssCategoryClassIds;
            _downloadUrl = options.DownloadUrl;
        }

        public async Task InstallPrerequisites(string guid, int projectId)
        {
            _logger.Info($"Installing prerequisites for {GameId}");
            try
            {
                var gameInstance = _gameInstanceRepository.Get(guid);
                if (gameInstance == null)
                {
                    _logger.Info($"Game instance {guid} could not be found");
                    return;
                }

                var project = await _projectRepository.GetProjectByIdAsync(projectId, true);
                if (project == null)
                {
                    _logger.Info($"Project {projectId} could not be found");
                    return;
                }

                // Checked only after both lookups succeed, so a missing instance or project is
                // reported before the category.
                if (!ProjectNeedsPrerequisites(project))
                {
                    _logger.Info($"Project '{project.Name}', ID: '{projectId}' doesn't require any prerequisites");
                    return;
                }

                // For example, install path D:/Games/X with sub path X gives D:/Games/X/X, under
                // which Binaries/Win64 is resolved.
                var ue4ssTargetPath = Path.Combine(gameInstance.InstallPath, _gameRootSubPath);
                await _uE4SSManagementService.InstallAsync(ue4ssTargetPath, _ue4ssLayout, _downloadUrl);
            }
            catch (Exception ex)
            {
                _logger.Error(ex,$"An error has occurred while installing game {GameId} prerequisites. Error: {ex.Message}");
                throw;
            }
        }

        internal bool ProjectNeedsPrerequisites(Project project)
        {
            // A null project, category section or category id all mean no prerequisites are
            // needed.
            if (project?.CategorySection?.GameCategoryId == null)
            {
                return false;
            }

            return _ue4ssCategoryClassIds.Contains(project.CategorySection.GameCategoryId);
        }
    }
}
