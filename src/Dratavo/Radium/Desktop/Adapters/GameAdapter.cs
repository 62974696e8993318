/*
 * Publishes game changes through GameChanged. Initialize sends the current game ID and state from
 * FriendsManager, so existing subscribers start with a known value.
 */
using System;
using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Desktop.Models.Game;
using Dratavo.Radium.Friends;

namespace Dratavo.Radium.Desktop.Adapters
{
    public class GameAdapter : IGameAdapter, IDesktopAdapter
    {
        #region public events
        public event EventHandler<GameChangedEventArgs> GameChanged;
        #endregion

        #region public methods
        public void Initialize()
        {
            RaiseGameChanged(FriendsManager.Instance.CurrentGameID, FriendsManager.Instance.CurrentGameState);
        }
        #endregion

        #region GameChanged
        public void RaiseGameChanged(int gameID, Overlay.GameStates state)
        {
            // The handler is copied to a local so that an unsubscribe after the null check cannot
            // cause a null reference. With no subscribers, the change is dropped.
            var handler = GameChanged;
            if (handler != null)
            {
                handler(this, new GameChangedEventArgs(gameID, state));
            }

        }
        #endregion
    }
}
