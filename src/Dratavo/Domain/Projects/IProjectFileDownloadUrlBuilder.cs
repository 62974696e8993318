namespace Dratavo.Domain.Projects
{
    using System;

    /// <summary>
    /// A builder that handles the file download location.
    /// </summary>
    public interface IProjectFileDownloadUrlBuilder
    {
        /// <summary>
        /// Builds the download url.
        /// </summary>
        Uri Build(string url);
    }
}
