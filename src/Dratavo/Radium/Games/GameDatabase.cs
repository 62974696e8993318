/*
 * Keeps one process-wide cache of Game records from the addon service, keyed by game Id, and
 * offers filtered views of it. GetRemoteItems fetches the full game list from the service.
 * ProcessRemoteItems upserts those games into the shared _collection. GetLastUpdated and
 * GetServiceTimestamp report the newest local and service timestamps. The views are rebuilt on
 * every read, and NotificationGames stays empty until the inherited _hasInitialized flag is set.
 */
using System;
using System.Collections.Generic;
using Dratavo.Radium.Addons;
using System.Linq;
using Dratavo.ServiceClients;
using Dratavo.Radium.Addons.ServiceClient;
using System.Reflection;
using Dratavo.AddonService.DataModels.Client;

namespace Dratavo.Radium.Games
{
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class GameDatabase : BaseAddonServiceDatabase<Int32, Game>
    {

        /// <summary>
        /// Single shared instance; the private constructor keeps other code from creating more.
        /// </summary>
        private static readonly GameDatabase _instance = new GameDatabase();
        public static GameDatabase Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Passes g =&gt; g.Id as the key selector, so each game is stored under its Id.
        /// </summary>
        private GameDatabase()
            : base(g => g.Id)
        {
        }

        /// <summary>
        /// Builds a new list on every read, so callers get a snapshot that later updates do not
        /// change.
        /// </summary>
        public List<Game> GamesSupportingAddons
        {
            get
            {
                return GetCollection().Values.Where(p => p.SupportsAddons).ToList();
            }
        }

        /// <summary>
        /// Each read rebuilds the set from GamesSupportingAddons and leaves out the game whose Id
        /// is 432.
        /// </summary>
        public HashSet<int> NonMinecraftAddonGameIDs =>
            new HashSet<int>(GamesSupportingAddons.Where(g => g.Id != 432).Select(g => g.Id));

        public List<Game> Games
        {
            get
            {
                return GetCollection().Values.ToList();
            }
        }

        /// <summary>
        /// Yields nothing until _hasInitialized is set; otherwise returns a deferred query, so it
        /// reflects the collection at the time it is enumerated.
        /// </summary>
        public IEnumerable<Game> NotificationGames
        {
            get
            {
                if (!_hasInitialized)
                    return Enumerable.Empty<Game>();

                return GetCollection().Values.Where(g => g.SupportsNotifications);
            }
        }

        public string GameList
        {
            get
            {
                // formats a comma-separated list of the games supporting addons for use in UI text
                return string.Join(", ", GamesSupportingAddons.Select(p => p.Name).ToArray());
            }
        }

        /// <summary>
        /// Upserts each item by Id and always reports success; cached games missing from items are
        /// left in place, not removed.
        /// </summary>
        public override bool ProcessRemoteItems(Game[] items)
        {
            foreach (var item in items)
            {
                // The update delegate returns the fetched game, so an existing Id takes the newly
                // fetched copy in place of its old entry.
                _collection.AddOrUpdate(item.Id, item, (i, game) => item);
            }

            return true;
        }

        /// <summary>
        /// Searches only addon-supporting games, so the Id of a game without addon support returns
        /// null as if it were unknown.
        /// </summary>
        public Game GetGameByID(Int32 gameTypeID)
        {
            return GamesSupportingAddons.FirstOrDefault(g => g.Id == gameTypeID);
        }

        /// <summary>
        /// Gives the newest DateModified in the cache; a null or empty collection yields
        /// DateTime.MinValue instead.
        /// </summary>
        public override DateTime GetLastUpdated()
        {
            //Return the latest modified timestamp of all the games.
            //Fall back to min value if we have nothing.
            if (_collection == null || _collection.Count <= 0)
            {
                return DateTime.MinValue.ToUniversalTime();
            }

            return _collection.Values.OrderByDescending(g => g.DateModified).FirstOrDefault().DateModified;
        }

        /// <summary>
        /// Throws when the call fails, returns no response, or returns an empty list, so an empty
        /// game list is never accepted; when the response itself is null, the message shows an
        /// empty status code.
        /// </summary>
        public override Game[] GetRemoteItems()
        {
            var games = AddonServiceClient.Instance.GetGames(true);
            if (games != null && games.Success && games.Response != null && games.Response.Count > 0) return games.Response.ToArray();
            throw new Exception(string.Format("Failed to fetch game database with status code {0}", games?.StatusCode));
        }

        public override string GetFriendlyName()
        {
            return "Games";
        }

        public override ServiceResponse<DateTime> GetServiceTimestamp()
        {
            return AddonServiceClient.Instance.GetGameDatabaseTimestamp();
        }
    }
}
