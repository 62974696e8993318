/*
 * Central store of game instances. It is initialized with priority settings and a delegate that
 * receives instance events. Instances are looked up by id, type, game id or install path, and
 * added, replaced or removed. It also saves to disk, saves sync transactions, runs update checks
 * per instance type, and maps game type ids to creation delegates.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.Compression;
using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Instance;
using Dratavo.Domain.Settings.Global;
using Dratavo.Radium.DesktopService.Features.Mods;
using Dratavo.Radium.DesktopService.Features.Mods.Events;

namespace Dratavo.Radium.Games.Instance
{
    public interface IGameInstanceRepository
    {
        int Count { get; }
        IEnumerable<IGameInstance> EnabledGamesInstances { get; }

        /// <summary>
        /// The delegate given here receives the events defined by IGameInstanceDatabaseDelegate for
        /// instances this store handles.
        /// </summary>
        void Initialize(PrioritySettings prioritySettings, IGameInstanceDatabaseDelegate gameInstanceDatabaseDelegate);

        IGameInstance Get(string id);

        IGameInstance Get(Guid id);

        /// <summary>
        /// The class constraint makes TGameInstance a reference type, so the generic lookups can
        /// return null.
        /// </summary>
        TGameInstance Get<TGameInstance>(string id) where TGameInstance : class, IGameInstance;

        bool TryGet(Guid guid, out IGameInstance result);

        bool TryGet<TGameInstance>(string id, out TGameInstance result) where TGameInstance : class, IGameInstance;

        IEnumerable<IGameInstance> GetAll();

        IEnumerable<T> GetAllOfType<T>() where T : IGameInstance;

        IEnumerable<IGameInstance> GetByGameId(GameId gameId);

        IEnumerable<IGameInstance> GetIfExists(IEnumerable<string> ids);

        bool Exists(string id);

        bool Remove(Guid id);

        Task SaveSyncTransactionsAsync();

        void NotifyGameInstanceChanged(IGameInstance gameInstance, GameInstanceChangesInfo changes);

        /// <summary>
        /// By default, adding an instance also saves to disk and publishes a detected event; pass
        /// false to skip either step.
        /// </summary>
        void AddGameInstance(IGameInstance instance, bool saveToDisk = true, bool publishDetectedEvent = true);

        IGameInstance GetGameInstanceByInstallPath(string path);
        bool ReplaceGameInstance(Guid guid, IGameInstance instance);
        /// <summary>
        /// Takes the same parameters as CreateGameInstanceDelegate, the delegate type registered
        /// per game type id.
        /// </summary>
        IGameInstance CreateForGame(int gameTypeID, string name, string installPath);
        Task ValidateInitializationByTypeAsync(Type type, bool skipUpdateCheck = false);

        /// <summary>
        /// An after profile sync task to kick off the update checking on a mod and modpack profile.
        /// </summary>
        /// <param name="type"></param>
        void CheckForUpdatesAfterProfileSync(Type type);

        /// <summary>
        /// Clears all singletons, cleans memory and removes timers
        /// </summary>
        void Shutdown();
        void CheckForUpdates(Type type = null, bool isInitializationCheck = false);
        void SaveToDisk();
        void QueueSaveToDisk(Type gameInstanceType);
        /// <summary>
        /// One creation delegate can cover several game type ids through the params array;
        /// RegisterGameType(t, m, 1, 2) registers m for ids 1 and 2.
        /// </summary>
        void RegisterGameType(Type gameInstanceType, CreateGameInstanceDelegate method, params int[] gameTypeIDs);
    }
}
