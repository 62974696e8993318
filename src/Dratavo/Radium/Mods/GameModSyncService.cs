/*
 * Brings a game's mods folder in line with the mods its game instance lists. SyncGameMods loads
 * the instance and builds a repository for the folder through the injected factory, then reads the
 * folder's entries. A delete pass and an add-or-update pass each queue work on that same
 * repository, and SavePendingOperations runs once at the end. An entry is kept only when its mod
 * is still listed, its file id matches the listed file and its hash verifies.
 */
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Games.Instance;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.Radium.Mods
{
    internal class GameModSyncService : IGameModSyncService
    {
        private readonly IGameInstanceRepository _gameInstanceRepository;
        private readonly Func<string, IModFolderRepository> _installedModFileRepositoryFactory;

        public GameModSyncService(IGameInstanceRepository gameInstanceRepository, Func<string, IModFolderRepository> installedModFileRepositoryFactory)
        {
            _gameInstanceRepository = gameInstanceRepository;
            _installedModFileRepositoryFactory = installedModFileRepositoryFactory;
        }

        public void SyncGameMods(string gameInstanceId, string gameModsFolder, bool shouldUnzipMods)
        {
            // The factory is called on every sync, so each call works with its own repository for
            // the given folder.
            IGameInstance gameInstance = _gameInstanceRepository.Get(gameInstanceId);
            IModFolderRepository installedModFileRepository = _installedModFileRepositoryFactory(gameModsFolder);
            IEnumerable<InstalledModFile> installedModFiles = installedModFileRepository.Get();

            SyncFolders(installedModFileRepository, installedModFiles, gameInstance.InstalledMods, shouldUnzipMods);
        }

        private void SyncFolders(IModFolderRepository installedModFileRepository, IEnumerable<InstalledModFile> installedModFiles, IEnumerable<AddonInstance> gameInstanceAddons, bool shouldUnzipModFile)
        {
            // Deletes are queued before adds and updates, so a file that fails its hash is removed
            // before its fresh copy lands, and both are queued before anything is saved.
            ProcessDeletedMods(installedModFileRepository, installedModFiles, gameInstanceAddons);
            ProcessAddedOrUpdatedMods(installedModFileRepository, installedModFiles, gameInstanceAddons, shouldUnzipModFile);

            // Runs once, after both passes have queued their work.
            installedModFileRepository.SavePendingOperations();
        }

        private void ProcessAddedOrUpdatedMods(IModFolderRepository installedModFileRepository, IEnumerable<InstalledModFile> installedModFiles, IEnumerable<AddonInstance> gameInstanceAddons, bool shouldUnzipModFile)
        {
            // A mod unpacked from an archive has one entry for each of its files.
            ILookup<int, InstalledModFile> installedModsLookup = installedModFiles.ToLookup(g => g.ModId);
            
            foreach (AddonInstance addonInstance in gameInstanceAddons)
            {
                // A mod with no entry yields a single null installedFile, which IsModFileSynched
                // treats as not synced; so does any one of its files that is not synced.
                if (installedModsLookup[addonInstance.ModID].DefaultIfEmpty().Any(installedFile => IsModFileSynched(addonInstance.InstalledFile, installedFile, installedModFileRepository) == false))
                {
                    // Queues the instance's current file id. When that file id has several
                    // unsynced entries, it is still queued only once, because Any stops at the
                    // first one.
                    installedModFileRepository.EnqueueAddOrUpdate(addonInstance.InstalledFilePath, addonInstance.ModID, addonInstance.InstalledFile.Id, shouldUnzipModFile);
                }
            }
        }

        private void ProcessDeletedMods(IModFolderRepository installedModFileRepository, IEnumerable<InstalledModFile> installedModFiles, IEnumerable<AddonInstance> gameInstanceAddons)
        {
            // Keyed by mod id, so two listed addons with the same ModID make ToDictionary throw
            // before anything is queued.
            Dictionary<int, AddonInstance> gameInstanceAddonsLookup = gameInstanceAddons.ToDictionary(g => g.ModID);

            foreach (InstalledModFile installedFile in installedModFiles)
            {
                // Example: the folder has entries for mods 5 and 7, and the instance lists 5 and
                // 9. The entry for 7 is deleted; the entry for 5 is deleted only if its hash
                // fails. The add pass then queues 9, and queues 5 if it is stale.
                if (gameInstanceAddonsLookup.ContainsKey(installedFile.ModId) == false
                    || installedModFileRepository.IsHashVerified(installedFile) == false)
                {
                    installedModFileRepository.EnqueueDelete(installedFile);
                }
            }
        }

        /// <summary>
        /// Three checks must all pass to return true: the entry is non-null, its FileId equals the
        /// source file's Id, and its hash verifies. Example: the listed file has Id 100 and the
        /// entry has FileId 99, so it returns false and the mod is re-queued.
        /// </summary>
        private bool IsModFileSynched(ProjectFile sourceModFile, InstalledModFile targetModFile, IModFolderRepository installedModFileRepository)
        {
            if (targetModFile == null || targetModFile.FileId != sourceModFile.Id)
            {
                return false;
            }

            if (installedModFileRepository.IsHashVerified(targetModFile) == false)
            {
                return false;
            }

            return true;
        }
    }
}
