/*
 * Supplies the mod file analyzer for a given game id.
 */
using Dratavo.Domain.Games;

namespace Dratavo.Domain.Mods.Files
{
    public interface IGameModFileAnalyzerFactory
    {
        IGameModFileAnalyzer Create(GameId gameId);
    }
}
