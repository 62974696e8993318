using System.Net;

namespace Dratavo.Domain.Projects
{
    /// <summary>
    /// Builds the HTTP request headers for the project file fake download request.
    /// </summary>
    /// <remarks>Adding or modifying HTTP headers for the download fake request only.</remarks>
    public interface IProjectFileDownloadHeadersBuilder
    {
        /// <summary>
        /// The parent modpack id may be null when the download is not part of a modpack.
        /// </summary>
        WebHeaderCollection Build(string url, int? parentModpackProjectId);
    }
}
