/*
 * Event data carrying the game instance involved in a game change.
 */
using System;

namespace Dratavo.Radium.Plugins
{
    public class GameChangedEventArgs : EventArgs
    {
        public IGameInstance Game { get; set; }
    }
}
