namespace Dratavo.Radium.Chat.Parsing {
    /// <summary>
    /// Represents an object that contains chat message content.
    /// </summary>
    public interface IChatMessageContainer {
        /// <summary>
        /// Gets a value indicating whether or not to use the legacy smiley image formats for supported chat message
        /// content.
        /// </summary>
        bool UseLegacy { get; }

        /// <summary>
        /// Gets a value indicating whether or not the <see cref="IChatMessageContainer"/> should display deferred
        /// content directly, or to display it as if it had been processes as raw html.
        /// </summary>
        bool DisplayDeferredContent { get; }

        /// <summary>
        /// Gets a value indicating whether or not the <see cref="IChatMessageContainer"/> should be sanitized when
        /// deferred content is not to be displayed directly.
        /// </summary>
        bool Sanitize { get; }
    }
}
