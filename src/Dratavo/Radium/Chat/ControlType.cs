namespace Dratavo.Radium.Chat {
    /// <summary>
    /// Defines formatting options for chat content.
    /// </summary>
    public enum ControlType {
        /// <summary>
        /// Standard WPF formatting.
        /// </summary>
        Xaml,

        /// <summary>
        /// DOM-friendly HTML formatting.
        /// </summary>
        Html
    }
}
