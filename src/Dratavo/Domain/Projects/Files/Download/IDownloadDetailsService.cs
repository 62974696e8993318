/*
 * Gets download details for a mod file; updateFromFileId may be null.
 */
using System.Threading.Tasks;

namespace Dratavo.Domain.Projects.Files.Download
{
    public interface IDownloadDetailsService
    {
        Task<DownloadDetails[]> GetAsync(int modId, int fileId, int? updateFromFileId);
    }
}
