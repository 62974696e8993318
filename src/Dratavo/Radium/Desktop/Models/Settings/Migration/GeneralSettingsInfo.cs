using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Settings;
using System;
using System.Linq;

namespace Dratavo.Radium.Desktop.Models.Settings.Migration
{
    /// <summary>
    /// Represents general program settings.
    /// </summary>
    public class GeneralSettingsInfo : IDesktopAdapterModel
    {
        #region Accessors
        /// <summary>
        /// Gets or sets if the client should run as administrator on startup.
        /// </summary>
        public Boolean RunAsAdmin { get; set; }

        /// <summary>
        /// Gets or sets the option specifying what happens when the close button on the client is pressed.
        /// </summary>
        public CloseOption CloseOption { get; set; }

        /// <summary>
        /// Gets or sets if chat should automatically format emoticons.
        /// </summary>
        public Boolean Emoticons { get; set; }

        /// <summary>
        /// Gets or sets if the client opens on startup, or should be left in the system tray.
        /// </summary>
        public Boolean OpenOnStartup { get; set; }

        /// <summary>
        /// Gets or sets if offline friends should be hidden from the friends list.
        /// </summary>
        public Boolean HideOfflineFriends { get; set; }

        /// <summary>
        /// Gets or sets if the client should attempt to share the status of running games on the user's machine with their friends.
        /// </summary>
        public Boolean ShareGameStatus { get; set; }

        /// <summary>
        /// Gets or sets if streamer mode is enabled.
        /// </summary>
        public Boolean StreamerMode { get; set; }

        /// <summary>
        /// Gets or sets if formatting such as bold, links and text replacments show in the chat. 
        /// </summary>
        public Boolean RichChat { get; set; }

        /// <summary>
        /// Gets or sets if the client should scroll to the first unread message when opening a new chat instance where the user has unread messages.
        /// </summary>
        public Boolean ScrollToFirstUnreadMessage { get; set; }

        /// <summary>
        /// Gets or sets if the client should synchronize friend data.
        /// </summary>
        public Boolean EnableFriendSync { get; set; }

        /// <summary>
        /// Gets or sets if the friends list should put friends at the top of the list if they are playing a game.
        /// </summary>
        public Boolean ShowPlayingCategory { get; set; }

        /// <summary>
        /// Gets or set the client release type.
        /// </summary>
        public Int32 ReleaseType { get; set; }

        /// <summary>
        /// Gets or sets a list of incompatibility alert messages that have been displayed to the user.
        /// </summary>
        public String[] IncompatibilityAlertHistory { get; set; }

        /// <summary>
        /// The command line arguments to pass to the process on startup.
        /// </summary>
        public String[] PreviousStartupArgs { get; set; }

        /// <summary>
        /// Gets or sets if the welcome message should be shown on the home page.
        /// </summary>
        public Boolean ShowWelcomeTutorial { get; set; }

        /// <summary>
        /// Gets or sets if the friends list should show its entries in compact mode, consuming less vertical space.
        /// </summary>
        public Boolean CompactFriendsList { get; set; }

        /// <summary>
        /// Gets or sets the last version of the client that was run on the machine.
        /// </summary>
        public String LastClientVersion { get; set; }

        /// <summary>
        /// Gets or sets the current locale for the client.
        /// </summary>
        public String Locale { get; set; }

        /// <summary>
        /// Gets or sets the referral code for the current client.
        /// </summary>
        public String ReferralCode { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="GeneralSettingsInfo"/> class.
        /// </summary>
        public GeneralSettingsInfo()
        {

        }
        #endregion
    }
}
