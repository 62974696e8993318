/*
 * Holds the client-wide settings as private backing fields behind properties, on top of
 * BaseSettings<GlobalSettings>. Most setters hand the field and new value to the base SetField. A
 * few use the bool that SetField returns to raise one of three events (toast position, streamer
 * mode, friends list location), and they raise it only when that result is true. Collection and
 * window getters create an empty object on first read, so they never return null.
 * ToastScreenName's getter converts the obsolete ToastScreenIndex into a screen name and then
 * calls Save.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;
using Dratavo.Common;
using Dratavo.Logging;
using Dratavo.Radium.Networking;
using Dratavo.Radium.Friends;
using Dratavo.UpdaterCore;
using Newtonsoft.Json;
using Dratavo.Radium.Voice;
using Dratavo.Common.Base;

namespace Dratavo.Radium.Settings
{
    /// <summary>
    /// Every setting here follows the same shape: a private field plus a property. Reads return the
    /// field directly, and writes go through the base type's SetField or OnPropertyChanged.
    /// Persisting is left to the base type, which this class reaches only through SetField,
    /// OnPropertyChanged and Save.
    /// </summary>
    [MirroredSingleton]
    public class GlobalSettings : BaseSettings<GlobalSettings>
    {
        #region Login Settings

        private string _userName;
        public string Username
        {
            // NoInlining stops the JIT from inlining the accessor into its callers, so every read
            // and write stays a real method call. The attribute is repeated on every accessor and
            // event raiser in this class.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _userName; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { SetField(ref _userName, value); }
        }

        private string _password;
        /// <summary>
        /// Password and EncryptedPassword are independent fields. Nothing in this class derives one
        /// from the other, so code that updates one must handle the other itself.
        /// </summary>
        public string Password
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _password; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { SetField(ref _password, value); }
        }

        private string _encryptedPassword;
        public string EncryptedPassword
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _encryptedPassword; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { SetField(ref _encryptedPassword, value); }
        }

        /// <summary>
        /// AutoLogin and RememberPassword are separate flags. Nothing here makes one depend on the
        /// other.
        /// </summary>
        private bool _autoLogin;

        [MirroredProperty]
        public bool AutoLogin
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _autoLogin; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { SetField(ref _autoLogin, value); }
        }

        private bool _rememberPassword;
        public bool RememberPassword
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _rememberPassword; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { SetField(ref _rememberPassword, value); }
        }

        private LagunaLoginSession _session;
        /// <summary>
        /// Only replacing the whole session object goes through this setter. Changes made to
        /// members of the LagunaLoginSession instance already held here never pass through it.
        /// </summary>
        public LagunaLoginSession Session
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _session; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { SetField(ref _session, value); }
        }

        private Guid _machineKey;
        public Guid MachineKey
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _machineKey; }
            // Unlike most setters, this one assigns directly and raises PropertyChanged for
            // "MachineKey" on every assignment. That includes an assignment that stores the same
            // Guid again.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set 
            { _machineKey = value; OnPropertyChanged("MachineKey"); }
        }
        #endregion

        #region General Client Settings

        private bool _softwareRendering;

        [MirroredProperty]
        public bool SoftwareModeRendering
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _softwareRendering; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { SetField(ref _softwareRendering, value); }
        }

        private bool _showReleaseNotes;

        [MirroredProperty]
        public bool ShowReleaseNotes
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this._showReleaseNotes; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { SetField(ref _showReleaseNotes, value); }
        }

        /// <summary>
        /// The setting is kept as a plain int. ReleaseTypeEnum is only a typed view over this same
        /// field.
        /// </summary>
        private int _appReleaseType;
        [MirroredProperty]
        public int ReleaseType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this._appReleaseType; }
            // Passing both names hands SetField the derived ReleaseTypeEnum as well as
            // ReleaseType. ReleaseTypeEnum has no setter of its own and reads this same field.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { SetField(ref _appReleaseType, value, "ReleaseType", "ReleaseTypeEnum"); }
        }

        /// <summary>
        /// JsonIgnore keeps this derived view out of Newtonsoft's JSON, so only the int ReleaseType
        /// is written and read back.
        /// </summary>
        [JsonIgnore]
        [MirroredProperty]
        public ReleaseTypes ReleaseTypeEnum
        {
            // The cast does not check that the value is a defined member. An int such as 7 with no
            // matching ReleaseTypes member still casts and comes back as that raw value.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return (ReleaseTypes)this._appReleaseType; }
        }

        private bool _condenseAddonListing;
        public bool CondenseAddonListing
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this._condenseAddonListing; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { SetField(ref _condenseAddonListing, value); }
        }

        private PerformanceMetrics _performanceConsoleMetrics;
        public PerformanceMetrics PerformanceConsoleMetrics
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this._performanceConsoleMetrics; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { SetField(ref _performanceConsoleMetrics, value); }
        }

        private string _themeName;
        public string ThemeName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this._themeName; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.SetField(ref _themeName, value); }
        }

        private bool _overlayRuntimeCheck;
        public bool OverlayRuntimeCheck
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this._overlayRuntimeCheck; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.SetField(ref _overlayRuntimeCheck, value); }
        }

        private bool _enableOverlay;
        [MirroredProperty]
        public bool EnableOverlay
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this._enableOverlay; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.SetField(ref _enableOverlay, value); }
        }

        private bool _isFirstRun;
        public bool IsFirstRun
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this._isFirstRun; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.SetField(ref _isFirstRun, value); }
        }

        private bool _noLogin;
        public bool NoLogin
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this._noLogin; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.SetField(ref _noLogin, value); }
        }

        private bool _showLabels;
        public bool ShowLabels
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this._showLabels; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.SetField(ref _showLabels, value); }
        }

        private bool _showGameTabs;
        public bool ShowGameTabs
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this._showGameTabs; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.SetField(ref _showGameTabs, value); }
        }

        private bool _showNavigationPane;
        public bool ShowNavigationPane
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this._showNavigationPane; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.SetField(ref _showNavigationPane, value); }
        }

        private bool _showDetailsPane;
        public bool ShowDetailsPane
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this._showDetailsPane; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.SetField(ref _showDetailsPane, value); }
        }

        private bool _reduceFramerate;
        [MirroredProperty]
        public bool ReduceFramerate
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this._reduceFramerate; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.SetField(ref _reduceFramerate, value); }
        }

        private bool _collectHardwareProfile;
        public bool CollectHardwareProfile
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return false; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.SetField(ref _collectHardwareProfile, value); }
        }

        private CloseOption _closeOption;
        [MirroredProperty]
        public CloseOption CloseOption
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this._closeOption; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.SetField(ref _closeOption, value); }
        }

        /// <summary>
        /// The value is stored as given. No lower or upper bound is applied in this class.
        /// </summary>
        private long _maxSettingsBackupFileSizeBytes;
        public long MaxSettingsBackupFileSizeBytes
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this._maxSettingsBackupFileSizeBytes; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.SetField(ref _maxSettingsBackupFileSizeBytes, value); }
        }

        private WindowSetting _mainWindowSettings;
        [MirroredProperty]
        public WindowSetting MainWindow
        {
            // A default WindowSetting is created on first read and kept. That assignment bypasses
            // SetField, so it raises no change notification. Setting null means the next read
            // creates a fresh default.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this._mainWindowSettings ?? (_mainWindowSettings = new WindowSetting()); }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.SetField(ref _mainWindowSettings, value); }
        }

        private string _lastClientVersion;
        public string LastClientVersion
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this._lastClientVersion; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.SetField(ref _lastClientVersion, value); }
        }

        private StringCollection _incompatibilityAlertHistory;
        public StringCollection IncompatibilityAlertHistory
        {
            // This is the same lazy pattern as MainWindow. An empty StringCollection is created on
            // first read, so callers can Add or Contains without a null check. Adding items
            // changes the collection in place and does not go through the setter.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this._incompatibilityAlertHistory ?? (_incompatibilityAlertHistory = new StringCollection()); }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.SetField(ref _incompatibilityAlertHistory, value); }
        }

        private bool _runElevated;
        [MirroredProperty]
        public bool RunElevated
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this._runElevated; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.SetField(ref _runElevated, value); }
        }

        private bool _overlayChecked;
        public bool OverlayChecked
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this._overlayChecked; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.SetField(ref _overlayChecked, value); }
        }

        private bool _enableEmoticons;
        [MirroredProperty]
        public bool EnableEmoticons
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this._enableEmoticons; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.SetField(ref _enableEmoticons, value); }
        }

        public const string EnableLegacyChatStylesPropertyName = "EnableLegacyChatStyles";
        private bool _enableLegacyChatStyles;
        /// <summary>
        /// Gets or sets whether legacy style chat embeds should be shown.
        /// </summary>
        [MirroredProperty]
        public bool EnableLegacyChatStyles
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this._enableLegacyChatStyles; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.SetField(ref _enableLegacyChatStyles, value); }
        }

        private bool _autoStart;
        [MirroredProperty]
        public bool AutoStart
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _autoStart; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { SetField(ref _autoStart, value); }
        }

        private StringCollection _previousStartupArgs;
        public StringCollection PreviousStartupArgs
        {
            // This is the same lazy creation as IncompatibilityAlertHistory. Replacing the
            // collection goes through SetField, but editing its items does not.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this._previousStartupArgs ?? (_previousStartupArgs = new StringCollection()); }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.SetField(ref _previousStartupArgs, value); }
        }

        private string _locale;
        [MirroredProperty]
        public string Locale
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this._locale; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.SetField(ref _locale, value); }
        }

        private StringCollection _announcementHistory;
        [MirroredProperty]
        public StringCollection AnnouncementHistory
        {
            // An empty collection is created on first read if none is set. Only assigning a new
            // collection reaches SetField.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this._announcementHistory ?? (_announcementHistory = new StringCollection()); }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.SetField(ref _announcementHistory, value); }
        }

        private StringCollection _badgeHistory;
        public StringCollection BadgeHistory
        {
            // This is the same lazy creation. Item edits happen in place on the shared
            // StringCollection.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this._badgeHistory ?? (_badgeHistory = new StringCollection()); }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.SetField(ref _badgeHistory, value); }
        }

        private bool _processHighPriority;
        [MirroredProperty]
        public bool ProcessHighPriority
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this._processHighPriority; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.SetField(ref _processHighPriority, value); }
        }
        
        private bool _hideOfflineFriends;
        [MirroredProperty]
        public bool HideOfflineFriends
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this._hideOfflineFriends; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (this.SetField(ref _hideOfflineFriends, value))
                {
                    var friendsManager = BaseSingleton<FriendsManager>.Instance;
                }
            }
        }

        private bool _sortRecent;
        public bool SortByRecent
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this._sortRecent; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.SetField(ref _sortRecent, value); }
        }

        /// <summary>
        /// With no access modifier the field is private, like the others. Until it is assigned it
        /// holds DateTime.MinValue, the default for the struct.
        /// </summary>
        DateTime _lastSuggestedFriendNotification;
        public DateTime LastSuggestedFriendNotification
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this._lastSuggestedFriendNotification; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.SetField(ref _lastSuggestedFriendNotification, value); }
        }

        private bool _maximizeChatWindow;
        public bool MaximizeChatWindow
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this._maximizeChatWindow; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.SetField(ref _maximizeChatWindow, value); }
        }

        private bool _shareGameStatus;
        [MirroredProperty]
        public bool ShareGameStatus
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this._shareGameStatus; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.SetField(ref _shareGameStatus, value); }
        }
        #endregion

        #region LAN Interoperability
        #region PreferredFriendsPort
        /// <summary>
        /// Any int is accepted. Nothing here keeps it within the 0 to 65535 TCP/UDP port range.
        /// </summary>
        private int _preferredFriendsPort;
        public int PreferredFriendsPort
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this._preferredFriendsPort; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.SetField(ref _preferredFriendsPort, value); }
        }
        #endregion
        #endregion

        #region Notification
        private bool _hideToastsWhileInGame;
        [MirroredProperty]
        public bool HideToastsWhileInGame
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _hideToastsWhileInGame; }
            // The property name is passed explicitly here, while the neighbouring
            // EnableToastNotifications setter leaves it out.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { SetField(ref _hideToastsWhileInGame, value, "HideToastsWhileInGame"); }
        }

        private bool _enableToastNotifications;
        [MirroredProperty]
        public bool EnableToastNotifications
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this._enableToastNotifications; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.SetField(ref _enableToastNotifications, value); }
        }

        /// <summary>
        /// Unlike the string collections above, this getter does not create a dictionary. It
        /// returns null until one is assigned or loaded. Adding or updating entries through the
        /// ConcurrentDictionary happens in place and never reaches SetField.
        /// </summary>
        private ConcurrentDictionary<ToastCategory, NotificationSetting> _notificationSettings;
        
        /// <summary>
        /// Gets or sets settings for each toast category.
        /// </summary>
        [MirroredProperty]
        public ConcurrentDictionary<ToastCategory, NotificationSetting> NotificationSettings 
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this._notificationSettings; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.SetField(ref _notificationSettings, value); }
        }
        /// <summary>
        /// Raised from both the ToastPosition and the ToastScreenName setters, so one handler
        /// covers a change of either position or screen.
        /// </summary>
        public event EventHandler ToastPositionChanged;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnToastPositionChanged()
        {
            // The delegate is copied to a local first. A handler removed on another thread between
            // the null check and the call therefore cannot turn the call into a null dereference.
            var e = ToastPositionChanged;
            if (e != null)
                e(this, EventArgs.Empty);
        }

        private NotificationPosition _toastPosition;
        [MirroredProperty]
        public NotificationPosition ToastPosition
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this._toastPosition; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // The event fires only when SetField returns true. So a write that SetField
                // reports as no change raises nothing here.
                if (SetField(ref _toastPosition, value, "ToastPosition"))
                    OnToastPositionChanged();
            }
        }

        private int _toastScreenIndex;
        /// <summary>
        /// This is kept only as the input for the migration in ToastScreenName's getter, which sets
        /// it to -1 once it has been handled.
        /// </summary>
        [Obsolete("Use ToastScreenName instead")]
        public int ToastScreenIndex
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this._toastScreenIndex; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.SetField(ref _toastScreenIndex, value); }
        }

        private string _toastScreenName;
        [MirroredProperty]
        public string ToastScreenName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Legacy ToastScreenIndex migration
                if (ToastScreenIndex >= 0)
                {
                    // Any index of 0 or more counts as not yet migrated. Only a negative value,
                    // set to -1 below, marks the migration as done, so the block runs until one
                    // pass completes without an exception.
                    try
                    {
                        // The stored index is resolved against the monitors present at the moment
                        // of this read.
                        var screens = System.Windows.Forms.Screen.AllScreens;
                        // For example, index 1 with two screens assigns screens[1].DeviceName
                        // through the setter, which can raise ToastPositionChanged. Index 3 with
                        // two screens leaves the name as it was.
                        if (ToastScreenIndex < screens.Length)
                            ToastScreenName = screens[ToastScreenIndex].DeviceName;

                        // The index is cleared even when it was out of range. That way a monitor
                        // that is no longer present does not keep the migration pending.
                        ToastScreenIndex = -1;
                        // Save is called from inside a getter, so the same read that performs the
                        // migration also persists the new name and the cleared index.
                        Save();
                    }
                    catch (Exception e)
                    {
                        // The failure is logged and the getter still returns the current name. If
                        // it happened before the index was reset, the migration runs again on the
                        // next read.
                        Logger.Error(e);
                    }
                }
                return this._toastScreenName;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // A screen change shares ToastPositionChanged with ToastPosition. As there, the
                // event is raised only when SetField returns true.
                if (SetField(ref _toastScreenName, value, "ToastScreenName"))
                    OnToastPositionChanged();
            }
        }
        #endregion

        private bool _showWelcomeTutorial;
        public bool ShowWelcomeTutorial
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this._showWelcomeTutorial; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.SetField(ref _showWelcomeTutorial, value); }
        }

        public event EventHandler EnableStreamerModeChanged;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnEnableStreamerModeChanged()
        {
            // The handler is read twice here, once for the null check and once for the call.
            // OnToastPositionChanged copies it to a local instead.
            if (EnableStreamerModeChanged != null)
                EnableStreamerModeChanged(this, EventArgs.Empty);
        }

        private bool _enableStreamerMode;
        [MirroredProperty]
        public bool EnableStreamerMode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this._enableStreamerMode; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // This setter is the only place in this class that raises
                // EnableStreamerModeChanged. It does so only when SetField returns true.
                if (SetField(ref _enableStreamerMode, value))
                    OnEnableStreamerModeChanged();
            }
        }

        private bool _showBadge;
        public bool ShowBadge
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this._showBadge; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.SetField(ref _showBadge, value); }
        }

        private string _referralCode;
        public string ReferralCode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this._referralCode; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.SetField(ref _referralCode, value); }
        }

        [MirroredProperty]
        public bool CompactFriendsList
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this._compactFriendsList; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // This setter bypasses SetField. It raises PropertyChanged for
                // "CompactFriendsList" on every assignment, including one that stores the same
                // value.
                _compactFriendsList = value;
                OnPropertyChanged("CompactFriendsList");
            }
        }

        /// <summary>
        /// This backing field is declared after its property. Field order has no effect on the
        /// property's behaviour.
        /// </summary>
        private bool _compactFriendsList;

        private bool _unexpectedTaskBarItemInfoCrash;
        public bool UnexpectedTaskBarItemInfoCrash
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this._unexpectedTaskBarItemInfoCrash; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.SetField(ref _unexpectedTaskBarItemInfoCrash, value); }
        }

        private bool _legacyDestroyVoiceSettingsFile;
        public bool LegacyDestroyVoiceSettingsFile
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this._legacyDestroyVoiceSettingsFile; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.SetField(ref _legacyDestroyVoiceSettingsFile, value); }
        }

        private bool _enableRichChat;
        [MirroredProperty]
        public bool EnableRichChat
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this._enableRichChat; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.SetField(ref _enableRichChat, value); }
        }

        private int _friendsListLocation;
        [MirroredProperty]
        public int FriendsListLocation
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this._friendsListLocation; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // The value is a plain int with no range check here. The change event follows only
                // when SetField returns true.
                if (this.SetField(ref _friendsListLocation, value))
                    this.OnFriendsListLocationChanged();
            }
        }

        public event EventHandler FriendsListLocationChanged;

        /// <summary>
        /// This raiser is private, so outside code cannot fire FriendsListLocationChanged. It fires
        /// only through the FriendsListLocation setter.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnFriendsListLocationChanged()
        {
            // The local copy guards against a handler being removed between the null check and the
            // call, as in OnToastPositionChanged.
            var e = FriendsListLocationChanged;
            if (e != null)
                e(this, EventArgs.Empty);
        }

        private bool _scrollToFirstUnread;
        [MirroredProperty]
        public bool ScrollToFirstUnread
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this._scrollToFirstUnread; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.SetField(ref _scrollToFirstUnread, value); }
        }

        private bool _neverAskForCallQuality;
        public bool NeverAskForCallQuality
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this._neverAskForCallQuality; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.SetField(ref _neverAskForCallQuality, value); }
        }

        private DateTime _lastCallQualityCheckDateUtc;
        /// <summary>
        /// The setter stores the DateTime as given, including its Kind. The Utc in the name is not
        /// enforced here, so callers must pass a UTC value themselves.
        /// </summary>
        public DateTime LastCallQualityCheckDateUtc
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this._lastCallQualityCheckDateUtc; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.SetField(ref _lastCallQualityCheckDateUtc, value); }
        }

        private bool _allowFriendSync;
        public bool AllowFriendSync
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this._allowFriendSync; }
            // This is a plain flag stored through SetField, with no event beyond anything SetField
            // itself raises.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.SetField(ref _allowFriendSync, value); }
        }

        private bool _showPlayingCategory;
        [MirroredProperty]
        public bool ShowPlayingCategory
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this._showPlayingCategory; }
            // This is the last setting in the class. Like most others, it is a plain flag with
            // nothing raised beyond what SetField does.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.SetField(ref _showPlayingCategory, value); }
        }
    }
}
