using System.Threading.Tasks;

namespace Dratavo.Domain.Projects.Operation
{
    /// <summary>
    /// Service to handle project operation startup tasks
    /// </summary>
    public interface IProjectOperationStartupService
    {
        /// <summary>
        /// Runs once at startup to deal with operations stored earlier.
        /// </summary>
        Task InitializeAsync();
    }
}
