/*
 * Supplies the mod files scanner for a given game id.
 */
using Dratavo.Domain.Games;

namespace Dratavo.Domain.Mods.Files
{
    public interface IGameModFilesScannerFactory
    {
        IGameModFilesScanner Create(GameId gameId);
    }
}
