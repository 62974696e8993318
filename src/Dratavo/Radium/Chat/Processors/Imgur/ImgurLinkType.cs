namespace Dratavo.Radium.Chat.Processors.Imgur {
    /// <summary>
    /// Represents the type of imgur link that is being linked.
    /// </summary>
    public enum ImgurLinkType {
        /// <summary>
        /// A single imgur image.
        /// </summary>
        Image,

        /// <summary>
        /// An imgur album.
        /// </summary>
        Album,

        /// <summary>
        /// An imgur gallery.
        /// </summary>
        Gallery
    }
}
