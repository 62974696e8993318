/*
 * Bindable model of a friend suggestion that comes from a platform, from a game, or from another
 * person. Type decides where the display values come from. Platform suggestions build static
 * avatar URLs from the numeric platform value. Game suggestions build them from GameID and read
 * their label from the game database. Other types use AvatarUrl.
 */
using System;
using Dratavo.Common;
using Dratavo.Common.Base;
using Dratavo.Radium.Networking;
using Dratavo.Radium.Games;
using Dratavo.Friends.Enums;

namespace Dratavo.Radium.Friends
{
    [Serializable]
    public class FriendSuggestion : BaseClass
    {

        private FriendPlatform _platform;
        private int _gameID;
        private int _friendID;
        private string _username;
        private string _avatarUrl;
        private int _friendCount;
        private FriendSuggestionType _type;

        public FriendSuggestion()
        {
        }

        /// <summary>
        /// Plain assignment with no SetField call, unlike Username, AvatarUrl, FriendCount and
        /// Type.
        /// </summary>
        public FriendPlatform Platform
        {
            get
            {
                return _platform;
            }
            set
            {
                _platform = value;
            }
        }

        public int GameID
        {
            get
            {
                return _gameID;
            }
            set
            {
                _gameID = value;
            }
        }

        [MirroredProperty]
        public int FriendID
        {
            get
            {
                return _friendID;
            }
            set
            {
                _friendID = value;
            }
        }

        [MirroredProperty]
        public string Username
        {
            get
            {
                return _username;
            }
            set
            {
                this.SetField(ref _username, value, "Username");
            }
        }

        [MirroredProperty]
        public string AvatarUrl
        {
            get
            {
                return _avatarUrl;
            }
            set
            {
                this.SetField(ref _avatarUrl, value, "AvatarUrl");
            }
        }

        [MirroredProperty]
        public string NotificationLabel
        {
            // The Platform type gives the platform's friendly string. The Game type gives the
            // game's name, or null when GameID is not in the game database. Any other type gives
            // null.
            get
            {
                if (this.Type == FriendSuggestionType.Platform)
                {
                    return Platform.ToFriendlyString();
                }
                else if (this.Type == FriendSuggestionType.Game)
                {
                    var game = GameDatabase.Instance.GetByKey(this.GameID);
                    if (game != null)
                    {
                        return game.Name;
                    }
                }
                return null;
            }
        }

        public string IconUrl
        {
            get
            {
                if (this.Type == FriendSuggestionType.Platform)
                {
                    // The enum is cast to int for the path, so a platform value of 3 yields the
                    // static URL for Data/Avatars/3/Avatar_64x64.png.
                    return ServiceConstants.GetStaticUrl(String.Format("Data/Avatars/{0}/Avatar_64x64.png", (int)this.Platform));
                }
                else if (this.Type == FriendSuggestionType.Game)
                {
                    return ServiceConstants.GetStaticUrl(string.Format("Data/Avatars/Addons/{0}/Avatar_64x64.png", this.GameID));
                }
                else
                {
                    return this.AvatarUrl;
                }
            }
        }

        public string SmallAvatar
        {
            // Platform suggestions use the 16x16 image, while game suggestions use the same 64x64
            // path as IconUrl.
            get
            {
                if (this.Type == FriendSuggestionType.Platform)
                {
                    return ServiceConstants.GetStaticUrl(String.Format("Data/Avatars/{0}/Avatar_16x16.png", (int)this.Platform));
                }
                else if (this.Type == FriendSuggestionType.Game)
                {
                    return ServiceConstants.GetStaticUrl(string.Format("Data/Avatars/Addons/{0}/Avatar_64x64.png", this.GameID));
                }
                else
                {
                    return this.AvatarUrl;
                }
            }
        }

        [MirroredProperty]
        public string LargeAvatar
        {
            // Platform suggestions get the 32x32 image and game suggestions the 64x64 one.
            get
            {
                if (this.Type == FriendSuggestionType.Platform)
                {
                    return ServiceConstants.GetStaticUrl(String.Format("Data/Avatars/{0}/Avatar_32x32.png", (int)this.Platform));
                }
                else if (this.Type == FriendSuggestionType.Game)
                {
                    return ServiceConstants.GetStaticUrl(string.Format("Data/Avatars/Addons/{0}/Avatar_64x64.png", this.GameID));
                }
                else
                {
                    return this.AvatarUrl;
                }
            }
        }

        public string LargeIconUrl
        {
            // Same as LargeAvatar for platforms. Game suggestions get the 128x128 image, so GameID
            // 432 maps to Data/Avatars/Addons/432/Avatar_128x128.png.
            get
            {
                if (this.Type == FriendSuggestionType.Platform)
                {
                    return ServiceConstants.GetStaticUrl(String.Format("Data/Avatars/{0}/Avatar_32x32.png", (int)this.Platform));
                }
                else if (this.Type == FriendSuggestionType.Game)
                {
                    return ServiceConstants.GetStaticUrl(string.Format("Data/Avatars/Addons/{0}/Avatar_128x128.png", this.GameID));
                }
                else
                {
                    return this.AvatarUrl;
                }
            }
        }

        public int FriendCount
        {
            get
            {
                return _friendCount;
            }
            set
            {
                SetField(ref _friendCount, value, "FriendCount");
            }
        }

        public FriendSuggestionType Type
        {
            get
            {
                return _type;
            }
            set
            {
                // NotificationLabel is named along with Type because its value is derived from
                // Type.
                SetField(ref _type, value, "NotificationLabel", "Type");
            }
        }

        public Boolean IsFriendSync
        {
            get
            {
                // True only for the Platform and Game types, the same two types that get generated
                // URLs instead of AvatarUrl.
                return Type == FriendSuggestionType.Platform || Type == FriendSuggestionType.Game;
            }
        }
    }
}
