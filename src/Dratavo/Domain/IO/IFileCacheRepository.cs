/*
 * Cached file paths keyed by project id and file id, with a cleanup operation.
 */
namespace Dratavo.Domain.IO
{
    public interface IFileCacheRepository
    {
        bool Exists(int projectId, int fileId);
        void Add(int projectId, int fileId, string filePath);
        void Remove(int projectId, int fileId);
        string Get(int projectId, int fileId);
        void Cleanup();
    }
}
