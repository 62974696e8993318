using System;

namespace Dratavo.Radium.Games
{
    /// <summary>
    /// Raised when a game id is not in the local game database.
    /// </summary>
    public class GameNotFoundException : Exception
    {
        public GameNotFoundException(int gameId) : base($"Game {gameId} was not found")
        {
            GameId = gameId;
        }

        public int GameId { get; }
    }
}
