using Dratavo.Domain.Projects.Files.DeltaDiff;
using System.Threading.Tasks;

namespace Dratavo.TechService.Projects.Files.DeltaDiff
{
    /// <summary>
    /// The delta diff packages between two files of a project. The mods web service client has no
    /// call that fetches one, so no package is available: null, which ProjectFileService answers
    /// with a full download of the new file.
    /// </summary>
    internal class ProjectFileDeltaDiffRepository : IProjectFileDeltaDiffRepository
    {
        public Task<ProjectFileDeltaDiff> GetAsync(int projectId, int currentFileId, int newFileId)
        {
            return Task.FromResult<ProjectFileDeltaDiff>(null);
        }
    }
}
