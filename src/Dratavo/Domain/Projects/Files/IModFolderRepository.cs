using Dratavo.Domain.Games.Instance;
using System.Collections.Generic;

namespace Dratavo.Domain.Projects.Files
{
    /// <summary>
    /// Provides IO access to scan and modify files within the ModFolder.
    /// </summary>
    public interface IModFolderRepository
    {
        IEnumerable<InstalledModFile> Get();
        /// <summary>
        /// Changes wait in a queue and reach disk only when SavePendingOperations is called.
        /// </summary>
        void EnqueueAddOrUpdate(string sourceFilePath, int modId, int fileId, bool shouldUnzipModFile);
        void EnqueueDelete(InstalledModFile installedModFile);
        /// <summary>
        /// True when the file on disk matches its expected hash.
        /// </summary>
        bool IsHashVerified(InstalledModFile installedModFile);
        void SavePendingOperations();
    }
}
