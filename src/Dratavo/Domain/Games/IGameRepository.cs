/*
 * Game catalogue with async initialization and cache refresh, lookups by id including a Try form,
 * and sets of games tied to addons.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dratavo.Domain.Games
{
    public interface IGameRepository
    {
        HashSet<int> NonMinecraftAddonGameIDs { get; }
        List<Game> GamesSupportingAddons { get; }
        Task InitializeAsync(bool requireData, bool updateRemoteCache);
        Game Get(int gameId);
        bool TryGet(int gameId, out Game game);
        Game GetByKey(int gameId);
        Task UpdateCacheAsync(bool force);
    }
}
