using Dratavo.Domain.Games;

namespace Dratavo.Domain.Projects.Files
{
    /// <summary>
    /// A factory to return the file scanner for a game.
    /// </summary>
    public interface IGameModFilesScannerFactory
    {
        /// <summary>
        /// Returns the scanner meant for the given game.
        /// </summary>
        IGameModFilesScanner Create(GameId gameId);
    }
}
