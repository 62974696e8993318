namespace Dratavo.Radium.Fuel
{
    /// <summary>
    /// Idle is 0, the initial value. Member order sets the underlying values and must stay stable
    /// to match the C++ version.
    /// </summary>
    public enum FuelLaunchStatus
    {
        /// <summary>   No game is running. This is the initial value for status. </summary>
        Idle = 0,

        /// <summary>   Starting to attempt to launch the game. The launch has not yet succeeded. </summary>
        PreLaunch,

        /// <summary>   The launch is progress and has succeeded. </summary>
        Launching,

        /// <summary>   An async initial install is in progress. </summary>
        LoadingInstall,

        /// <summary>   An update install is in progress. </summary>
        LoadingUpdate,

        /// <summary>   The launch succeeded. </summary>
        Succeeded,

        /// <summary>   The launch was cancelled. Follows the PreLaunch status. </summary>
        Cancelled,

        // Note: We need this to preserve interoperability with the C++ version.
        /// <summary>   Values that represent unknown failures. </summary>
        Failed_Unknown,

        /// <summary>   The most common failure, and should hopefully be only failure most of the time. </summary>
        Failed_NetworkError,

        /// <summary>   Error in game install (corruption, missing files, used to run ppv) </summary>
        Failed_InstallationInvalid,

        /// <summary>   Game failed to launch because the user had not logged in with our app yet. </summary>
        Failed_RunFromTwitchApp,

        /// <summary>   Game is already launching or running. </summary>
        Failed_AlreadyRunning,

        /// <summary>   Only one PreLaunch event can be active at a time. </summary>
        Failed_AnotherInProgress,

        /// <summary>   Full scans and minor updates do not allow for simultaneous launches or runs. </summary>
        Failed_InstallationOrUpdateInProgress,

        /// <summary>   We will try to do an initial install before giving up, but occasionally we will still fail at some level. </summary>
        Failed_NotInstalled,

        /// <summary>   Failures of this type will mainly occur when an update needs to happen, but the game is already running or the update
        ///             fails. </summary>
        Failed_NeedsUpdate,

        /// <summary>   User is not entitled to the game, can occur with certain freemium games. </summary>
        Failed_NotEntitled,

        /// <summary>   Running a product without logging in to twitch. </summary>
        Failed_NotLoggedIn,

        /// <summary>   May occur if a user was trying to launch a 32-bit game on a 64-bit OS. </summary>
        Failed_WrongArchitecture,

        /// <summary>   Game failed to launch due to the executable being accidentally moved or similar. </summary>
        Failed_FileNotFound,
    }
}
