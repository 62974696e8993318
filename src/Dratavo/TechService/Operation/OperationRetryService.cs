/*
 * Re-runs a failed project operation by rebuilding a Minecraft modpack install task and queuing it
 * on the Minecraft install task manager. The operation record is looked up by id, and its instance
 * id is resolved to an install directory, through the game-instance repository first and the
 * modpack-instance repository second. The journal in that directory decides the path taken. With
 * no journal, the task is rebuilt with the FTB source. With a journal, its task type must be the
 * modpack install, and its stored source is used. CanRetryOperation checks the status, the retry
 * flag and the install directory, but it does not read the journal.
 */
using Dratavo.Domain.Games;
using Dratavo.Domain.Modpacks;
using Dratavo.Domain.Modpacks.Journal;
using Dratavo.Domain.Operation;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Operation;
using Dratavo.Games.Minecraft;
using Dratavo.Games.Minecraft.InstallTasks;
using Dratavo.Logging;
using Dratavo.Radium.Games.Instance;
using Dratavo.Radium.InstallManagement;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Dratavo.TechService.Operation
{
    public class OperationRetryService : IOperationRetryService
    {
        private readonly ILogger _logger;
        private readonly IProjectOperationRepository _operationRepository;
        private readonly IInstallJournalService _installJournalService;
        private readonly IProjectRepository _projectRepository;
        private readonly IMinecraftInstallTaskFactory _minecraftInstallTaskFactory;
        private readonly IInstallTaskManagerProvider _installTaskManagerProvider;
        private readonly IGameInstanceRepository _gameInstanceRepository;
        private readonly IModpackInstanceRepository _modpackInstanceRepository;

        public OperationRetryService(
            ILogger logger,
            IProjectOperationRepository operationRepository,
            IInstallJournalService installJournalService,
            IProjectRepository projectRepository,
            IMinecraftInstallTaskFactory minecraftInstallTaskFactory,
            IInstallTaskManagerProvider installTaskManagerProvider,
            IGameInstanceRepository gameInstanceRepository,
            IModpackInstanceRepository modpackInstanceRepository)
        {
            _logger = logger;
            _operationRepository = operationRepository;
            _installJournalService = installJournalService;
            _projectRepository = projectRepository;
            _minecraftInstallTaskFactory = minecraftInstallTaskFactory;
            _installTaskManagerProvider = installTaskManagerProvider;
            _gameInstanceRepository = gameInstanceRepository;
            _modpackInstanceRepository = modpackInstanceRepository;
        }

        /// <summary>
        /// Returns once the task is queued, not when the install finishes. Failures before queuing
        /// throw a plain Exception: an unknown operation, an unresolvable or missing install
        /// directory, an unknown project or an unsupported journal task type.
        /// </summary>
        public async Task RetryOperationAsync(string operationId)
        {
            _logger.Info($"Retrying operation: {operationId}");

            var operation = await _operationRepository.GetByOperationIdAsync(operationId);
            if (operation is null)
            {
                throw new Exception($"Operation {operationId} not found");
            }

            // Resolve the install path from the game or modpack instance
            var installPath = ResolveInstallPath(operation.InstanceId);
            // The retry ends here both when the instance is not found and when its recorded
            // directory no longer exists, since the journal is read from that directory and the
            // rebuilt task installs into it.
            if (string.IsNullOrEmpty(installPath) || !Directory.Exists(installPath))
            {
                throw new Exception($"Could not resolve install path for operation {operationId}");
            }

            // Try to read the install journal for structured retry
            var journal = _installJournalService.ReadJournal(installPath);
            // ReadJournal returns null both when the file is absent and when reading or parsing
            // fails, so an unreadable journal also leads to the fresh install path.
            if (journal is null)
            {
                _logger.Info($"No install journal found at {installPath}, starting fresh install");
                await RetryMinecraftModpackInstallFreshAsync(operation, installPath);
                return;
            }

            _logger.Info($"Retrying task type: {journal.TaskType} at path: {installPath}");

            // Only the modpack install task type can be retried from a journal, and any other
            // recorded type throws instead of falling back to a fresh install.
            switch (journal.TaskType)
            {
                case OperationTaskType.MinecraftModpackInstall:
                    await RetryMinecraftModpackInstallAsync(operation, journal, installPath);
                    break;
                default:
                    throw new Exception($"Unsupported retry task type: {journal.TaskType}");
            }
        }

        /// <summary>
        /// A check for offering a retry. The operation must be non-null, flagged as retryable and
        /// in Failed status, and it must map to an existing install directory. Neither the journal
        /// nor the project is consulted here.
        /// </summary>
        public bool CanRetryOperation(ProjectOperationItem operation)
        {
            if (operation is null || !operation.CanRetry || operation.Status != ProjectOperationStatus.Failed)
            {
                return false;
            }

            var installPath = ResolveInstallPath(operation.InstanceId);
            if (string.IsNullOrEmpty(installPath) || !Directory.Exists(installPath))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Game instances are tried before modpack instances, so when an id matches in both, the
        /// path from the MinecraftGameInstance lookup is returned. A null or empty id, or an id
        /// found in neither repository, yields null.
        /// </summary>
        private string ResolveInstallPath(string instanceId)
        {
            if (string.IsNullOrEmpty(instanceId))
            {
                return null;
            }

            if (_gameInstanceRepository.TryGet<MinecraftGameInstance>(instanceId, out var gameInstance))
            {
                return gameInstance.InstallPath;
            }

            if (_modpackInstanceRepository.TryGet(instanceId, out var mpInstance))
            {
                return mpInstance.InstallPath;
            }

            return null;
        }

        private async Task RetryMinecraftModpackInstallFreshAsync(
            ProjectOperationItem operation,
            string installPath)
        {
            var project = await _projectRepository.GetProjectByIdAsync(operation.ProjectId, true, false);
            if (project is null)
            {
                throw new Exception($"Project {operation.ProjectId} not found for retry");
            }

            // Rebuilt from the stored operation fields and reusing the same operation id. Without
            // a journal, the install source defaults to FTB.
            var task = _minecraftInstallTaskFactory.CreateModpackInstallTask(
                project,
                operation.FileId,
                operation.Title,
                false,
                InstallSource.FTB,
                installPath,
                operation.OperationId);

            var taskManager = _installTaskManagerProvider.MinecraftInstallTaskManager;
            // The task is only queued here, and the install itself is not awaited by this method.
            taskManager.Enqueue(task);

            _logger.Info($"Fresh retry of Minecraft modpack install: project={operation.ProjectId}, file={operation.FileId}");
        }

        private async Task RetryMinecraftModpackInstallAsync(
            ProjectOperationItem operation,
            InstallJournal journal,
            string installPath)
        {
            // A journal stored without a source (null) falls back to FTB, as the fresh path does.
            // A stored integer is cast directly to the enum, so a value with no named member
            // passes through unchanged.
            var installSource = (InstallSource)(journal.InstallSource ?? (int)InstallSource.FTB);

            var project = await _projectRepository.GetProjectByIdAsync(operation.ProjectId, true, false);
            if (project is null)
            {
                throw new Exception($"Project {operation.ProjectId} not found for retry");
            }

            // Differs from the fresh path only in taking the install source from the journal.
            var task = _minecraftInstallTaskFactory.CreateModpackInstallTask(
                project,
                operation.FileId,
                operation.Title,
                false,
                installSource,
                installPath,
                operation.OperationId);

            var taskManager = _installTaskManagerProvider.MinecraftInstallTaskManager;
            // As in the fresh path, the install is queued and not awaited.
            taskManager.Enqueue(task);

            _logger.Info($"Retried Minecraft modpack install: project={operation.ProjectId}, file={operation.FileId}");
        }
    }
}
