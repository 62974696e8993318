/*
 * Exception for a failed game detection, carrying the game's numeric ID in its message and GameID.
 */
using System;

namespace Dratavo.Radium.Games
{
    class GameDetectionException : Exception
    {
        public GameDetectionException(int gameID) : base($"Failed detecting game {gameID}")
        {
            GameID = gameID;
        }

        public int GameID { get; }
    }
}
