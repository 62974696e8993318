namespace Dratavo.Radium.Chat.Processors.YouTube {

    /// <summary>
    /// Represents a viewer capable of viewing youtube data.
    /// </summary>
    public interface IYouTubeViewer {
        /// <summary>
        /// Gets or sets the URL.
        /// </summary>
        string Url { get; set; }

        /// <summary>
        /// Gets or sets the video id.
        /// </summary>
        string VideoID { get; set; }

        /// <summary>
        /// Gets or sets the URL of the video thumbnail image.
        /// </summary>
        string ImageUrl { get; set; }

        /// <summary>
        /// Gets or sets the title of the video.
        /// </summary>
        string Title { get; set; }
    }
}
