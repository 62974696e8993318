/*
 * Holds one game's overlay options, keyed by GameID and kept in CompanionSettings' per-game map.
 * Each of two derived flags combines two stored values. ShouldAutomatch combines
 * GameSupportsAutomatching and EnableAutomatching, and EnableOverlayHooking combines EnableOverlay
 * with a cleared HookFailed. Setters pass the derived property's name to SetField alongside their
 * own, so listeners refresh both. GameName is looked up in GameDatabase on each read.
 */
using System;
using Dratavo.Common;
using Dratavo.Common.Tasking;
using Dratavo.Common.Settings;
using Dratavo.Common.Base;
using Dratavo.Addons.Common;
using Dratavo.Addons.Common.Logging;
using Dratavo.Radium.Themes;
using Dratavo.Radium.Overlay;
using Dratavo.Radium.Preferences;
using Dratavo.Radium.Settings;
using Dratavo.Radium.Notifications;
using Dratavo.Radium.Controls;
using Dratavo.Radium.Utilities;
using Dratavo.Radium.Windows;
using Dratavo.Radium.Controls.SettingsItems;
using Dratavo.Radium.Client;
using Dratavo.Radium.InternetExplorer;
using Dratavo.Radium.Games;
using Dratavo.Radium.Services.FriendsService;
using Dratavo.AddOns;
using Newtonsoft.Json;
namespace Dratavo.Radium.Overlay
{
    [Serializable]
    public class GameOverlaySetting : BaseClass
    {
        private int _gameId;

        [MirroredProperty]
        public int GameID
        {
            get
            {
                return _gameId;
            }

            set
            {
                SetField(ref _gameId, value, "GameID");
            }
        }

        [MirroredProperty]
        public string GameName
        {
            get
            {
                // Looked up on every read rather than cached; an id that the database does not
                // know gives null.
                Game g = GameDatabase.Instance.GetByKey(_gameId);
                return ( g != null ) ? g.Name : null;
            }
        }

        [MirroredProperty]
        public string GameAsset
        {
            get
            {
                Game g = GameDatabase.Instance.GetByKey(_gameId);
                return null;
            }
        }

        /// <summary>
        /// JsonIgnore keeps this out of the saved JSON, so after loading it holds its initializer
        /// value of true until it is set again.
        /// </summary>
        [MirroredProperty]
        [JsonIgnore]
        public bool GameSupportsAutomatching
        {
            get
            {
                return _gameSupportsAutomatching;
            }

            set
            {
                // ShouldAutomatch depends on this flag, so its name is reported as well.
                SetField(ref _gameSupportsAutomatching, value, new string[] { "GameSupportsAutomatching", "ShouldAutomatch" });
            }
        }
        private bool _gameSupportsAutomatching = true;

        [MirroredProperty]
        public bool EnableAutomatching
        {
            get
            {
                return _enableAutomatching;
            }

            set
            {
                SetField(ref _enableAutomatching, value, new string[] { "EnableAutomatching", "ShouldAutomatch" });
            }
        }
        private bool _enableAutomatching = true;

        [JsonIgnore]
        public bool ShouldAutomatch
        {
            get
            {
                // Both flags default to true, so automatching is on until either one is cleared;
                // for example, EnableAutomatching true with GameSupportsAutomatching false gives
                // false.
                return GameSupportsAutomatching && EnableAutomatching;
            }
        }

        public bool EnableOverlay
        {
            get
            {
                return _enableOverlay;
            }

            set
            {
                // EnableOverlayHooking is derived from this flag, so its name is reported as well.
                SetField(ref _enableOverlay, value, new string[] { "EnableOverlay", "EnableOverlayHooking" });
            }
        }
        private bool _enableOverlay = true;

        public bool HookFailed
        {
            get
            {
                return _hookFailed;
            }

            set
            {
                // A failed hook turns EnableOverlayHooking false even while EnableOverlay stays
                // true, hence the second name.
                SetField(ref _hookFailed, value, new string[] { "HookFailed", "EnableOverlayHooking" });
            }
        }
        private bool _hookFailed = false;

        [MirroredProperty]
        [JsonIgnore]
        public bool EnableOverlayHooking
        {
            get
            {
                return EnableOverlay && !HookFailed;
            }
            set
            {
                // Assigning this property writes EnableOverlay and always clears HookFailed. For
                // example, with EnableOverlay true and HookFailed true the getter yields false,
                // and assigning true here makes it true again.
                EnableOverlay = value;
                HookFailed = false;
            }
        }

        /// <summary>
        /// Public parameterless constructor; new instances start with GameID 0 and the flag values
        /// from the field initializers above.
        /// </summary>
        public GameOverlaySetting()
        {
            
        }
    }
}
