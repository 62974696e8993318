using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Dratavo.Games.Minecraft {
    /// <summary>
    /// Finds, refreshes, imports and deletes game instances.
    /// </summary>
    public interface IMinecraftInstanceService {
        void ReconcileCurrentInstanceRoot();
        void Refresh();
        Task RefreshAsync();
        /// <summary>
        /// Backups are deleted too unless deleteBackups is false.
        /// </summary>
        bool Delete(MinecraftGameInstance instance, bool deleteBackups = true, string operationId = null);

        /// <summary>
        /// Task that imports an instance from the file system such as
        /// when the user drag and drops a modpack to thier instances folder.
        /// </summary>
        Task ImportInstanceAsync(DirectoryInfo directory);

        /// <summary>
        /// Returns null when no modloader API project can be resolved; existingProjectIds lists
        /// projects already on the instance.
        /// </summary>
        Task<(int modloaderApiProjectId, int modloaderApiFileId)?> ResolveModloaderApiModAsync(string instanceId, IReadOnlyCollection<int> existingProjectIds);
    }
}
