/*
 * Holds a user's profile fields as change-notifying properties and loads the user's game lazily
 * from GameDatabase by GameID. Setting GameID drops the cached Game and announces StatusMessage
 * and GameImageURL, since both can depend on the game. StatusMessage falls back to the game's name
 * when no message of its own is set.
 */
namespace Dratavo.Radium.Base
{
    using System;
    using Dratavo.AddOns;
    using Dratavo.Common.Base;
    using Dratavo.Radium.Games;
    using Dratavo.Radium.InstallManagement;
    using Dratavo.Radium.Models;
    using Newtonsoft.Json;

    public class BaseUser : BaseClass
    {
        private int _userId;
        private string _username;
        private string _avatarUrl;
        private DateTime _lastActivity;
        private int _gameId;
        private Game _game;
        private string _statusMessage;

        public int UserID
        {
            get { return _userId; }
            set { SetField(ref _userId, value); }
        }

        public string Username
        {
            get { return _username; }
            // DisplayName is announced along with Username, so anything bound to it refreshes when
            // the name changes.
            set { SetField(ref _username, value); OnPropertyChanged("DisplayName"); }
        }

        public string AvatarUrl
        {
            get { return _avatarUrl; }
            set { SetField(ref _avatarUrl, value); }
        }

        public DateTime LastActivity
        {
            get { return _lastActivity; }
            set { SetField(ref _lastActivity, value); }
        }

        public int GameID
        {
            get { return _gameId; }
            set
            {
                SetField(ref _gameId, value);
                // Clearing the cache makes the next Game read look up the new ID instead of
                // returning the earlier game.
                _game = null;

                OnPropertyChanged("StatusMessage");
                OnPropertyChanged("GameImageURL");
            }
        }

        public string StatusMessage
        {
            get
            {
                if (_statusMessage == null && Game != null)
                {
                    return Game.Name;
                }

                return _statusMessage;
            }

            set { SetField(ref _statusMessage, value); }
        }

        public Game Game
        {
            get
            {
                // An ID of 0 means no game and skips the lookup; if the lookup returns null, it
                // runs again on every read.
                if (_game == null && _gameId != 0)
                {
                    _game = GameDatabase.Instance.GetByKey(_gameId);
                }

                return _game;
            }
        }
    }
}
