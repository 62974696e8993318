/*
 * Lists installed mod files, queues add-or-update and delete operations, checks a file's hash, and
 * saves the pending operations.
 */
using System.Collections.Generic;

namespace Dratavo.Domain.Mods.ModFolder
{
    public interface IModFolderRepository
    {
        IEnumerable<InstalledModFile> Get();
        void EnqueueAddOrUpdate(string sourceFilePath, int modId, int fileId, bool shouldUnzipModFile);
        void EnqueueDelete(InstalledModFile installedModFile);
        bool IsHashVerified(InstalledModFile installedModFile);
        void SavePendingOperations();
    }
}
