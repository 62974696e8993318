using Dratavo.Domain.Projects.Files;
using System.Threading.Tasks;

namespace Dratavo.Domain.Projects
{
    /// <summary>
    /// Perform a fake HTTP request, logging statistics associated with the request.
    /// </summary>
    /// <remarks>If a file ID is supplied, it will be used for logging purposes; otherwise, it's used to get the related file download URL.</remarks>
    public interface IProjectFakeDownloadService
    {
        /// <summary>
        /// The optional parent id ties the download to a modpack for logging.
        /// </summary>
        Task DownloadAsync(ProjectFile file, int? parentModpackProjectId = null);
    }
}
