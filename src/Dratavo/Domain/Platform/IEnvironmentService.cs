namespace Dratavo.Domain.Platform
{
    /// <summary>
    /// Provides access to platform-agnostic environment information.
    /// </summary>
    public interface IEnvironmentService
    {
        /// <summary>
        /// Gets the computer's hostname.
        /// </summary>
        string GetMachineName();

        /// <summary>
        /// Gets the user's documents folder path.
        /// </summary>
        string GetUserDocumentsFolderPath();

        /// <summary>
        /// Gets the documents folder path that is shared with multiple users.
        /// </summary>
        string GetSharedDocumentsFolderPath();
    }
}
