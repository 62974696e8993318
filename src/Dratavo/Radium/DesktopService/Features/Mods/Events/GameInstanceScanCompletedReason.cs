namespace Dratavo.Radium.DesktopService.Features.Mods.Events
{
    /// <summary>
    /// Outcome of a game instance scan; Error carries no detail about which instance failed.
    /// </summary>
    public enum GameInstanceScanCompletedReason
    {
        /// <summary>
        /// Success indicates that the operation has completed without error and your local game manager has received the scan results.
        /// </summary>
        Success,

        /// <summary>
        /// Error indicates that the operation encountered some error when processing the game instances.
        /// </summary>
        Error
    }
}
