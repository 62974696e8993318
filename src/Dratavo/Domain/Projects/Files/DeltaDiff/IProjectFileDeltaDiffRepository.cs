/*
 * Declares an asynchronous lookup of a delta-diff record by project id plus current and new file
 * ids.
 */
using System.Threading.Tasks;

namespace Dratavo.Domain.Projects.Files.DeltaDiff
{
    public interface IProjectFileDeltaDiffRepository
    {
        Task<ProjectFileDeltaDiff> GetAsync(int projectId, int currentFileId, int newFileId);
    }
}
