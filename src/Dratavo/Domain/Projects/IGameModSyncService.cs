namespace Dratavo.Domain.Projects
{
    /// <summary>
    /// Service that's responsible for managing configured sync groups
    /// </summary>
    /// <remarks>Game Specific</remarks>
    public interface IGameModSyncService
    {
        /// <summary>
        /// shouldUnzipMods decides whether synced archives get extracted into the mods folder.
        /// </summary>
        void SyncGameMods (string gameInstanceId, string gameModsFolder, bool shouldUnzipMods);
    }
}
