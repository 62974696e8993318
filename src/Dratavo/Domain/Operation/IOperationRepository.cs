namespace Dratavo.Domain.Operation
{
    /// <summary>
    /// Keeps the operation contexts that are live, keyed by operation id.
    /// </summary>
    public interface IOperationRepository
    {
        /// <summary>
        /// Try to get an operation by its id.
        /// </summary>
        /// <param name="id">The operation's id.</param>
        /// <param name="operationContext">The result of the search.</param>
        /// <returns>True if the operation was found.</returns>
        bool TryGet(string id, out IOperationContext operationContext);
        /// <summary>
        /// Try to remove an operation by its id.
        /// </summary>
        /// <param name="id">The id of the operation to remove.</param>
        /// <param name="operationContext">The result of the operation.</param>
        /// <returns>True if the operation was found and removed; otherwise, false.</returns>
        bool TryRemove(string id, out IOperationContext operationContext);
        /// <summary>
        /// Add a new operation to the repository.
        /// </summary>
        /// <param name="id">The operation's id to add.</param>
        /// <param name="operationContext">The operation context to add.</param>
        void Add(string id, IOperationContext operationContext);
        /// <summary>
        /// Delete an operation from the repository.
        /// </summary>
        /// <param name="id">The id of the operation to delete.</param>
        /// <returns>True if the operation was found and deleted; otherwise, false.</returns>
        bool Delete(string id);
    }
}
