namespace Dratavo.Radium.DesktopService.Features.Settings
{
    /// <summary>
    /// Member order sets the underlying values; BottomRight is 0, the value of an unset setting.
    /// </summary>
    public enum ToastPosition
    {
        /// <summary>
        /// Bottom right
        /// </summary>
        BottomRight,
        /// <summary>
        /// Bottom left
        /// </summary>
        BottomLeft,
        /// <summary>
        /// Top right
        /// </summary>
        TopRight,
        /// <summary>
        /// Top left
        /// </summary>
        TopLeft,
    }
}
