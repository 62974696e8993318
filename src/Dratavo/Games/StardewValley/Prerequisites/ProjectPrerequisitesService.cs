/*
 * Installs or updates SMAPI for a game instance. InstallPrerequisites queues the work, and inside
 * the queued action the detector reports whether SMAPI files are missing. The SMAPI project is
 * then fetched by id and installed when files are missing or when the instance's recorded SMAPI
 * prerequisite points to a file other than the project's default file. After a successful install,
 * the project and file ids are recorded on the game instance.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.Domain.Games;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Games.Prerequisites;
using Dratavo.Domain.IO;
using Dratavo.Domain.Projects.Files;
using Dratavo.Logging;
using Dratavo.Radium.Games.Instance;

namespace Dratavo.Games.StardewValley.Prerequisites
{
    /// <summary>
    /// Prerequisite kinds that the detector reports, of which SMAPI is the only member.
    /// </summary>
    internal enum ProjectPrerequisite
    {
        SMAPI
    }

    internal class ProjectPrerequisitesService : IConcreteProjectPrerequisitesService
    {
        private readonly ILogger _logger;
        private readonly IGameInstanceRepository _gameInstanceRepository;
        private readonly IProjectRepository _projectRepository;
        private readonly IPrerequisitesSerialExecutionQueue _prerequisitesSerialExecutionQueue;
        private readonly PrerequisiteDetector _stardewValleyPrerequisiteDetector;
        private readonly ISmapiInstaller _smapiInstaller;

        public GameId GameId { get; set; } = GameId.StardewValley;
        public IEnumerable<int> GamePrerequisites { get; set; } = new int[0];

        public ProjectPrerequisitesService(ILogger logger,
                                          IGameInstanceRepository gameInstanceRepository,
                                          IProjectRepository projectRepository,
                                          IPrerequisitesSerialExecutionQueue prerequisitesSerialExecutionQueue,
                                          PrerequisiteDetector stardewValleyPrerequisiteDetector,
                                          ISmapiInstaller smapiInstaller)
        {
            _logger = logger;
            _gameInstanceRepository = gameInstanceRepository;
            _projectRepository = projectRepository;
            _prerequisitesSerialExecutionQueue = prerequisitesSerialExecutionQueue;
            _stardewValleyPrerequisiteDetector = stardewValleyPrerequisiteDetector;
            _smapiInstaller = smapiInstaller;
        }

        public async Task InstallPrerequisites(string guid, int projectId)
        {
            await _prerequisitesSerialExecutionQueue.Enqueue(async () =>
            {
                // The guid serves as the game instance id for both detection and installation.
                var missingPrerequisites = _stardewValleyPrerequisiteDetector.GetMissingPrerequisites(guid);
                await InstallOrUpdateSmapiIfNeededAsync(guid, missingPrerequisites);
            });
        }

        private async Task InstallOrUpdateSmapiIfNeededAsync(string gameInstanceId, IEnumerable<ProjectPrerequisite> missingPrerequisites)
        {
            var missingSmapiPrerequisite = missingPrerequisites.Contains(ProjectPrerequisite.SMAPI);
            var gameInstance = _gameInstanceRepository.Get(gameInstanceId);

            // When files are missing, the recorded SMAPI prerequisite is removed up front, so the
            // instance no longer lists it even if the project lookup below fails and nothing is
            // installed.
            if (missingSmapiPrerequisite)
            {
                gameInstance.RemoveGamePrerequisiteByProjectId(Constants.kSmapiProjectId);
            }

            var project = await _projectRepository.GetProjectByIdAsync(Constants.kSmapiProjectId);

            // A missing project is only logged, and the method returns without throwing or
            // installing.
            if (project == null)
            {
                _logger.Error("Failed installing SMAPI prerequisite. Unable to find the SMAPI project");
                return;
            }

            // Example: if the files are present and the recorded file id equals the project's
            // default file id, both conditions are false and nothing is installed. A different or
            // absent record triggers an install over the existing files.
            if (!missingSmapiPrerequisite && !HasNewerSmapiVersion(gameInstance, project))
            {
                return;
            }

            _logger.Info($"Installing SMAPI prerequisite. File Name: {project.DefaultFile.FileName}, File Id: {project.DefaultFile.Id}");

            // If the installer throws, for example on a failed integrity check, the exception
            // propagates and no prerequisite record is added.
            await _smapiInstaller.InstallAsync(gameInstance, project);

            gameInstance.AddInstalledGamePrerequisite(new GamePrerequisite(
                project.Id, PrerequisiteType.Project, new ProjectVersion(project.Id, project.DefaultFile.Id)));
        }

        /// <summary>
        /// Only the first project-type record with the SMAPI project id is compared, and only by
        /// default file id. No record, or any differing file id, counts as newer.
        /// </summary>
        private bool HasNewerSmapiVersion(Radium.IGameInstance gameInstance, Project project)
        {
            var existingSmapiPrerequisite = gameInstance.InstalledGamePrerequisites
                                                        .Where(x => x.Type == PrerequisiteType.Project &&
                                                                    x.ProjectVersion.ProjectId == Constants.kSmapiProjectId)
                                                        .FirstOrDefault();

            if (existingSmapiPrerequisite == null)
            {
                return true;
            }

            if (existingSmapiPrerequisite.ProjectVersion.FileId == project.DefaultFile.Id)
            {
                return false;
            }

            return true;
        }
    }
}
