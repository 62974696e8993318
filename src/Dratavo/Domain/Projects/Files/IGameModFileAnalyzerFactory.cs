using Dratavo.Domain.Games;

namespace Dratavo.Domain.Projects.Files
{
    /// <summary>
    /// A factory to return a file analyzer.
    /// </summary>
    public interface IGameModFileAnalyzerFactory
    {
        /// <summary>
        /// Returns the analyzer meant for the given game.
        /// </summary>
        IGameModFileAnalyzer Create(GameId gameId);
    }
}
