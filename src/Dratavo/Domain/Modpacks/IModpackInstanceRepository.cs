using Dratavo.Domain.Games.Instance;
using System.Collections.Generic;

namespace Dratavo.Domain.Modpacks
{
    /// <summary>
    /// Manages user's modpacks in memory and on disk.
    /// </summary>
    public interface IModpackInstanceRepository
    {
        /// <summary>
        /// Lists the modpack instances that belong to the given game id.
        /// </summary>
        IEnumerable<ModpackInstance> GetModpacks(int gameId);
        /// <summary>
        /// Narrows the game's modpacks to those made from one project, so several instances of the
        /// same project can come back.
        /// </summary>
        IEnumerable<ModpackInstance> GetModpacksByProjectId(int gameId, int projectId);
        /// <summary>
        /// Get a modpack instance by its Id.
        /// </summary>
        /// <param name="modpackId"></param>
        /// <returns></returns>
        ModpackInstance GetModpack(string modpackId);

        /// <summary>
        /// Delete the modpack from memory and on disk.
        /// </summary>
        /// <param name="modpackId"></param>
        bool DeleteModpack(string modpackId);

        /// <summary>
        /// Get all modpack instances.
        /// </summary>
        /// <returns></returns>
        IEnumerable<ModpackInstance> GetAll();

        /// <summary>
        /// Save all modpack instance changes to disk.
        /// </summary>
        void SaveToDisk();

        /// <summary>
        /// Try to retrieve a specific modpack instance.
        /// </summary>
        /// <param name="modpackId">The modpack instance's id.</param>
        /// <param name="result"></param>
        /// <returns>True if found; otherwise, false.</returns>
        bool TryGet(string modpackId, out ModpackInstance result);

        /// <summary>
        /// Get a modpack by its install path.
        /// </summary>
        /// <param name="path">The file or folder path to the modpack instance.</param>
        /// <returns></returns>
        ModpackInstance GetModpackByInstallPath(string path);

        /// <summary>
        /// Checks to see if the modpack instance exists (is loaded) or not.
        /// </summary>
        /// <param name="modpackId">The modpack instance's id.</param>
        /// <returns></returns>
        bool Exists(string modpackId);

        /// <summary>
        /// Remove the modpack from memory and optionally delete it's file from disk.
        /// </summary>
        /// <param name="modpackId">The modpack instance's id.</param>
        /// <param name="saveToDisk">True to delete the modpack file from disk - default setting is true.</param>
        /// <returns></returns>
        bool RemoveModpack(string modpackId, bool saveToDisk = true);

        /// <summary>
        /// Add a new modpack to memory and optionally update the modpack file on disk.
        /// </summary>
        /// <param name="instance">The modpack instance to add.</param>
        /// <param name="saveToDisk">True to save any changes to the modpack file on disk - default setting is true.</param>
        void AddModpack(ModpackInstance instance, bool saveToDisk = true, bool publishDetectedEvent = true);

        /// <summary>
        /// Remove the modpack in-memory and replace it with a new instance.
        /// </summary>
        /// <param name="modpackId">The modpack instance ID to remove.</param>
        /// <param name="instance">The new modpack instance to add.</param>
        /// <remarks>This does NOT delete data on disk; it only replaces the in-memory modpack.</remarks>
        bool ReplaceModpack(string modpackId, ModpackInstance instance);

        /// <summary>
        /// Take a snapshot copy of a modpack instance (the project instances) and save it so they can restored if required.
        /// </summary>
        /// <param name="instance">The modpack to save a snapshot of.</param>
        /// <returns>The modpack instance folder path where the snapshot has been saved.</returns>
        string ToSnapshot(ModpackInstance instance);

        /// <summary>
        /// Restore a modpack instance (project instances) from a snapshot saved on disk.
        /// </summary>
        /// <param name="snapshot">The folder path where the snapshot is saved.</param>
        /// <returns>A modpack instance restored with the snapshot's files.</returns>
        ModpackInstance FromSnapshot(string snapshot);
    }
}
