using Dratavo.Domain.Projects.Operation;
using System.Threading.Tasks;

namespace Dratavo.Domain.Operation
{
    /// <summary>
    /// Callers are expected to check CanRetryOperation before calling RetryOperationAsync.
    /// </summary>
    public interface IOperationRetryService
    {
        /// <summary>
        /// Retries an IProject operation by given ID.
        /// </summary>
        /// <param name="operationId">The ID of the operation to retry.</param>
        /// <returns>A new task.</returns>
        Task RetryOperationAsync(string operationId);

        /// <summary>
        /// Checks whether a project operation can be retried.
        /// </summary>
        /// <param name="operation">The operation to check.</param>
        /// <returns>True if it can be retried, false if it can't</returns>
        bool CanRetryOperation(ProjectOperationItem operation);
    }
}
