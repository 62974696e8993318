/*
 * Search result for a game character whose subtitle comes from character or server data and whose
 * icon and Game follow GameID. Game is cached and cleared whenever GameID is set.
 */
using Dratavo.AddOns;
using Dratavo.Radium.Games;
using Dratavo.Radium.Networking;

namespace Dratavo.Radium.Friends
{
    public class CharacterSearchModel : BaseFriendSearchModel
    {
        private Game _Game;

        public string ServerName { get; set; }
        public string ServerRegion { get; set; }
        public string UniqueKey { get; set; }
        public string CharacterData { get; set; }

        public override string Description
        {
            get
            {
                // Precedence runs CharacterData, then server name and region, then whichever one
                // is set, then the base friend count; ServerName "A" with ServerRegion "EU" gives
                // "A - EU".
                if (CharacterData != null)
                {
                    return CharacterData;
                }
                else if (ServerName != null && ServerRegion != null)
                {
                    return ServerName + " - " + ServerRegion;
                }
                else if (ServerName != null)
                {
                    return ServerName;
                }
                else if (ServerRegion != null)
                {
                    return ServerRegion;
                }
                return base.Description;
            }
        }
        /// <summary>
        /// Setting GameID drops the cached Game and raises change notices for Game and IconUrl,
        /// since both are derived from the ID.
        /// </summary>
        public int GameID { get { return _GameID; } set { SetField(ref _GameID, value); _Game = null; OnPropertyChanged("Game"); OnPropertyChanged("IconUrl"); } }
        /// <summary>
        /// Lazy lookup: GameID 0 yields null without querying, and a null lookup result is not
        /// cached, so the next read queries again.
        /// </summary>
        public Game Game { get { if (_Game == null && _GameID != 0) _Game = GameDatabase.Instance.GetByKey(_GameID); return _Game; } }

        /// <summary>
        /// GameID 42 builds "/games/16/42.png" for GetStaticUrl; AvatarUrl is ignored.
        /// </summary>
        public override string IconUrl { get { return ServiceConstants.GetStaticUrl("/games/16/" + GameID + ".png"); } }
        private int _GameID;

        public CharacterSearchModel()
        {
        }
    }
}
