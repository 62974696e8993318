namespace Dratavo.Radium.DesktopService.Features.Mods.Events
{
    /// <summary>
    /// Says which part of an install token changed in a progress event.
    /// </summary>
    public enum InstallTaskProgressReason
    {
        //Updates the value of the properties specified with the InstallProgress object data
        UpdateInstallTokenValue,
        //Updates the String values...StatusText and StatusTitle
        UpdateInstallTokenStatusText,
        /// <summary>
        /// Carries the new StatusTitle text.
        /// </summary>
        UpdateInstallTokenStatusTitle,
        UpdateInstallTokenProgress, //The token progress has been updated
        UpdateInstallTokenIsActive, //Token active state has been updated
        UpdateInstallTokenIsPending, //Token pending state has been updated
        UpdateInstallTokenIsCancellationRequested, //The Token cancel state has been updated
        /// <summary>
        /// The task finished without error.
        /// </summary>
        Completed,
        Error // installTask completed with error
    }
}
