using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Prerequisites;
using Dratavo.Domain.Projects;
using Dratavo.Logging;
using Dratavo.Radium.Games.Instance;

 namespace Dratavo.Games.Core.UE4SS
 {
    public class Ue4ssPrerequisitesService : IConcreteProjectPrerequisitesService
    {
        public GameId GameId { get; }

        public IEnumerable<int> GamePrerequisites { get; set; } = Array.Empty<int>();

        private readonly ILogger _logger;
        private readonly IGameInstanceRepository _gameInstanceRepository;
        private readonly IProjectRepository _projectRepository;
        private readonly IUE4SSManagementService _uE4SSManagementService;
        private readonly string _gameRootSubPath;
        private readonly Ue4ssLayout _ue4ssLayout;
        private readonly int _ue4ssCategoryClassId;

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
            _ue4ssCategoryClassId   = ue4ssCategoryClassId;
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

                if (!ProjectNeedsPrerequisites(project))
                {
                    _logger.Info($"Project '{project.Name}', ID: '{projectId}' doesn't require any prerequisites");
                    return;
                }

                var ue4ssTargetPath = Path.Combine(gameInstance.InstallPath, _gameRootSubPath);
                await _uE4SSManagementService.InstallAsync(ue4ssTargetPath, _ue4ssLayout);
            }
            catch (Exception ex)
            {
                _logger.Error(ex,$"An error has occurred while installing game {GameId} prerequisites. Error: {ex.Message}");
                throw;
            }
        }

        internal bool ProjectNeedsPrerequisites(Project project)
        {
            if (project?.CategorySection?.GameCategoryId == null)
            {
                return false;
            }

            return project.CategorySection.GameCategoryId == _ue4ssCategoryClassId;
        }
    }
}
