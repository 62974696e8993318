namespace Dratavo.Radium.DesktopService.Features.Notifications
{
    /// <summary>
    /// Represents the type of button that was clicked on the toast.
    /// </summary>
    public enum ToastButton
    {
        /// <summary>
        /// The close toast button was clicked.
        /// </summary>
        Close,
        /// <summary>
        /// The body of the toast was clicked, not including buttons.
        /// </summary>
        Body,
        /// <summary>
        /// The primary button was clicked.
        /// </summary>
        Primary,
        /// <summary>
        /// The secondary button was clicked.
        /// </summary>
        Secondary,
        /// <summary>
        /// The tertiary button was clicked.
        /// </summary>
        Tertiary,
    }
}
