namespace Dratavo.Platform.Adapter.ForegroundDetection
{
    /// <summary>
    /// Result wrapper for foreground window detection
    /// </summary>
    public class ForegroundWindowDetectionResult
    {
        /// <summary>
        /// Has the client window detected to be active ( on top of other windows )
        /// </summary>
        public bool IsActive { get; set; }

        /// <summary>
        /// The <see cref="WindowForegroundType"/> of the window found to be in foreground
        /// </summary>
        public WindowForegroundType WindowType { get; set; }

        /// <summary>
        /// Description of the window found to be in foreground
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The window name argument is stored as Description; IsActive and WindowType are kept
        /// independently, so callers must check IsActive themselves.
        /// </summary>
        public ForegroundWindowDetectionResult(bool isActive, WindowForegroundType windowType, string windowName)
        {
            IsActive = isActive;
            WindowType = windowType;
            Description = windowName;
        }
    }
}
