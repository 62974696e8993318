using Dratavo.Domain.Projects;
using Dratavo.Radium.Mods;
using System;

namespace Dratavo.TechService.Projects
{
    /// <summary>
    /// Builds the address a project file is downloaded from: the file's download url with the
    /// service key, as ModDownloadUrlBuilder builds it for mod files.
    /// </summary>
    internal class ProjectFileDownloadUrlBuilder : IProjectFileDownloadUrlBuilder
    {
        public Uri Build(string url) => ModDownloadUrlBuilder.Build(url);
    }
}
