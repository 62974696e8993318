using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dratavo.Domain.Projects.Operation
{
    /// <summary>
    /// Repository for managing project operation history
    /// </summary>
    public interface IProjectOperationRepository
    {
        /// <summary>
        /// Add a new project operation to the repository
        /// </summary>
        /// <param name="operation">The operation to add</param>
        Task AddAsync(ProjectOperationItem operation);

        /// <summary>
        /// Update the status of an existing project operation
        /// </summary>
        /// <param name="operationId">The operation ID</param>
        /// <param name="status">The new status</param>
        Task UpdateStatusAsync(string operationId, ProjectOperationStatus status);

        /// <summary>
        /// Check if an operation exists in the repository
        /// </summary>
        /// <param name="operationId">The operation ID</param>
        /// <returns>True if the operation exists</returns>
        Task<bool> ExistsAsync(string operationId);
        /// <summary>
        /// Get a project operation by its operation ID
        /// </summary>
        /// <param name="operationId"></param>
        /// <returns></returns>
        Task<ProjectOperationItem> GetByOperationIdAsync(string operationId);

        /// <summary>
        /// Get all project operations
        /// </summary>
        /// <returns></returns>
        Task<List<ProjectOperationItem>> GetAllAsync();

        /// <summary>
        /// Get project operations by status
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        Task<List<ProjectOperationItem>> GetByStatusAsync(ProjectOperationStatus status);
        /// <summary>
        /// Delete project operations
        /// </summary>
        /// <param name="operationIds"></param>
        /// <returns></returns>
        Task DeleteAsync(IEnumerable<string> operationIds);
    }
}
