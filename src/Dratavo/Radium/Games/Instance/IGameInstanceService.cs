using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dratavo.Radium.Games.Instance
{
    /// <summary>
    /// Per-instance actions: initialization, update checks, install path and scans.
    /// </summary>
    public interface IGameInstanceService
    {
        void InitializeInstance(IGameInstance gameInstance);

        void InitializeInstances(IEnumerable<IGameInstance> gameInstances);

        /// <summary>
        /// Checks every mod of the instance for updates.
        /// </summary>
        Task CheckForUpdatesAsync(IGameInstance gameInstance);

        /// <summary>
        /// Verifies that the instance exists and has sufficient permissions. If not, triggers a removal.
        /// </summary>
        /// <param name="gameInstance"></param>
        /// <returns></returns>
        bool VerifyOrRemove(IGameInstance gameInstance);

        /// <summary>
        /// Removes all game instances of the specified type.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        void RemoveAllOfType<T>() where T : IGameInstance;

        /// <summary>
        /// Refreshes whether the installed files of the instance are still available.
        /// </summary>
        Task UpdateInstalledFileAvailabilityAsync(IGameInstance gameInstance);

        /// <summary>
        /// Changes where the game instance is installed.
        /// </summary>
        void SetInstallPath(IGameInstance gameInstance, string installPath);

        /// <summary>
        /// Scans for mod files on disk that are not yet tracked.
        /// </summary>
        void ScanUntrackedModFiles(IGameInstance gameInstance);
    }
}
