/*
 * Keeps one AddonDatabase per game ID, creating each on demand under a SmartLock. SaveAllToDisk
 * takes a snapshot of the databases under the lock and saves them after releasing it.
 * CheckForUpdates gets or creates the database for every game AddonsManager lists and refreshes
 * its cache. It skips the run if a check is already running, if the client is shutting down, or if
 * the service proxy is disconnected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dratavo.AddOns;
using Dratavo.Common.Base;
using Dratavo.Common.Collections;
using Dratavo.Common.Threading;
using Dratavo.Logging;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Core;
using Dratavo.Radium.Enumerations;
using Dratavo.Radium.Networking;

namespace Dratavo.Radium
{
    public class AddonDatabaseManager
    {
        public static AddonDatabaseManager Instance { get; } = new AddonDatabaseManager();

        private readonly SmartLock _smartLock;
        private readonly Dictionary<int, AddonDatabase> _addonDatabases;
        /// <summary>
        /// Set while CheckForUpdates runs, so that calls arriving meanwhile return at once.
        /// </summary>
        private bool _checkingForUpdates;
        private readonly List<AddonDatabase> _dirtyAddonDatabases;

        public AddonDatabaseManager()
        {
            _smartLock = new SmartLock("AddonDatabaseManager", -1);
            _addonDatabases = new Dictionary<int, AddonDatabase>();
            _dirtyAddonDatabases = new List<AddonDatabase>();
        }

        /// <summary>
        /// Get-or-create that never returns null. The first call for game 5 stores a new
        /// AddonDatabase(5), and later calls return that same instance. The lookup and the insert
        /// share one lock, so two threads cannot create two databases for one ID.
        /// </summary>
        public AddonDatabase GetByGameID(int gameID)
        {
            AddonDatabase addonDatabase;
            using (_smartLock.Enter())
            {
                if (_addonDatabases.TryGetValue(gameID, out addonDatabase))
                {
                    return addonDatabase;
                }
                addonDatabase = new AddonDatabase(gameID);
                _addonDatabases.Add(gameID, addonDatabase);
            }

            return addonDatabase;
        }

        public void SaveAllToDisk()
        {
            AddonDatabase[] allAddonsDatabases;
            using (_smartLock.Enter())
            {
                // Copying to an array lets the saves run outside the lock, and a concurrent
                // GetByGameID insert cannot disturb the loop.
                allAddonsDatabases = _addonDatabases.Values.ToArray();
            }

            foreach (var addonsDatabase in allAddonsDatabases)
            {
                addonsDatabase.SaveToDisk();
            }
        }

        public void CheckForUpdates(bool force = false)
        {
            if (_checkingForUpdates || CoreManager.State == EClientState.Shutdown || !ServiceProxy.Instance.IsConnected)
            {
                return;
            }
            _checkingForUpdates = true;

            try
            {
                // The query is lazy, so each game's database is fetched or created as the loop
                // reaches that game.
                var dirtyAddonDbs = AddonsManager.Instance.Games.Select(g => GetByGameID(g.ID)).Where(db => db != null);
                foreach (var dirtyAddonDb in dirtyAddonDbs)
                {
                    // An exception from one database ends the loop, so the remaining games are not
                    // updated in this run.
                    dirtyAddonDb.UpdateCache(force, false, false);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, "CheckForAddonUpdates raised exception in run");
            }
            finally
            {
                // The flag is reset even after an exception, so later checks are not blocked.
                _checkingForUpdates = false;
            }
        }
    }
}
