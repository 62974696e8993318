using Dratavo.Domain.Projects.Operation;
using Dratavo.Logging;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Dratavo.Domain.Services.Operation
{
    /// <summary>
    /// Startup service for project operations that recovers stale operations on application start
    /// </summary>
    internal class ProjectOperationStartupService : IProjectOperationStartupService
    {
        private readonly ILogger _logger;
        private readonly IProjectOperationRepository _projectOperationRepository;

        public ProjectOperationStartupService(ILogger logger, IProjectOperationRepository projectOperationRepository)
        {
            _logger = logger;
            _projectOperationRepository = projectOperationRepository;
        }

        /// <summary>
        /// Recovers stale project operations by marking them as failed
        /// </summary>
        public async Task InitializeAsync()
        {
            // Any operation still pending or in progress at startup belongs to an earlier run that
            // cannot still be executing it.
            _logger.Info("Recovering stale project operations...");

            // Get operations that are currently in progress or pending (considered stale)
            var inProgressOperations = await _projectOperationRepository.GetByStatusAsync(ProjectOperationStatus.InProgress);
            var pendingOperations = await _projectOperationRepository.GetByStatusAsync(ProjectOperationStatus.Pending);

            // Both lists are combined so the count logged and the loop below cover pending and
            // in-progress operations together.
            var staleOperations = inProgressOperations.Concat(pendingOperations).ToList();

            if (staleOperations.Count == 0)
            {
                _logger.Info("No stale project operations found.");
                return;
            }

            _logger.Info($"Found {staleOperations.Count} stale project operations. Marking as failed...");

            // Mark each stale operation as failed
            foreach (var operation in staleOperations)
            {
                // Updates run one at a time; if one throws, operations after it stay in their
                // stale status until the next startup.
                await _projectOperationRepository.UpdateStatusAsync(operation.OperationId, ProjectOperationStatus.Failed);
            }

            _logger.Info($"Successfully marked {staleOperations.Count} stale project operations as failed.");
        }
    }
}
