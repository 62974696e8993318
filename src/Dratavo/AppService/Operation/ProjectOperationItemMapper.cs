using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dratavo.Domain.Projects.Operation;
using Dratavo.Domain.Modpacks;
using FenlaLia.Contract.Project.Operation;
using Dratavo.Games.Minecraft;
using Dratavo.Radium.Games.Instance;

namespace Dratavo.AppService.Operation
{
    /// <summary>
    /// Maps install operations for the UI and works out whether each one may still be retried
    /// against the instance on disk.
    /// </summary>
    public class ProjectOperationItemMapper : IProjectOperationItemMapper
    {
        private readonly IGameInstanceRepository _gameInstanceRepository;
        private readonly IModpackInstanceRepository _modpackInstanceRepository;

        public ProjectOperationItemMapper(IGameInstanceRepository gameInstanceRepository, IModpackInstanceRepository modpackInstanceRepository)
        {
            _gameInstanceRepository = gameInstanceRepository;
            _modpackInstanceRepository = modpackInstanceRepository;
        }

        public ProjectOperationItemModel[] Map(IEnumerable<ProjectOperationItem> operations)
        {
            // A null sequence gives null, not an empty array. Null items are dropped before
            // mapping.
            return operations?
                .Where(o => o != null)
                .Select(Map)
                .ToArray();
        }

        public ProjectOperationItemModel Map(ProjectOperationItem operation)
        {
            if (operation == null)
                return null;

            var canRetry = CanRetryOperation(operation);

            return new ProjectOperationItemModel(
                operation.OperationId,
                operation.GameId,
                operation.ProjectId,
                operation.FileId,
                operation.Title,
                (ProjectOperationStatusType)operation.Status,
                operation.Author,
                operation.ThumbnailUrl,
                operation.InstanceId,
                canRetry,
                (global::FenlaLia.Contract.Project.ProjectType)operation.ProjectType,
                (global::FenlaLia.Contract.Project.Operation.ProjectOperationType)operation.OperationType,
                operation.CreationDate,
                operation.FileName);
        }

        /// <summary>
        /// Retry needs all of these: a failed, retryable operation; an install path that still
        /// exists; and, for Minecraft instances and all but mod operations, an unchanged modpack
        /// file id.
        /// </summary>
        private bool CanRetryOperation(ProjectOperationItem operation)
        {
            // Can only retry failed operations
            if (!operation.CanRetry || operation.Status != ProjectOperationStatus.Failed)
                return false;

            // Check if the instance path still exists on disk
            var instanceInstallPath = ResolveInstallPath(operation.InstanceId);
            if (string.IsNullOrEmpty(instanceInstallPath) || !Directory.Exists(instanceInstallPath))
                return false;

            // When the operation is a mod's or the instance is not a Minecraft game instance, this
            // file id check is skipped and the retry is still allowed.
            if (operation.ProjectType != Dratavo.Domain.Projects.ProjectType.Mod && _gameInstanceRepository.TryGet(operation.InstanceId, out MinecraftGameInstance gameInstance))
            {
                // For modpack operations, check if the modpack file has changed
                if (gameInstance.ModpackFileID != operation.FileId)
                    return false;
            }

            return true;
        }

        private string ResolveInstallPath(string instanceId)
        {
            if (string.IsNullOrEmpty(instanceId))
                return null;

            // Game instances are looked up before modpack instances, so a game instance wins if
            // both share the id.
            if (_gameInstanceRepository.TryGet(instanceId, out MinecraftGameInstance gameInstance))
            {
                return gameInstance.InstallPath;
            }

            if (_modpackInstanceRepository.TryGet(instanceId, out var modpackInstance))
            {
                return modpackInstance.InstallPath;
            }

            return null;
        }
    }
}
