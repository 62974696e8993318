namespace Dratavo.Radium.Chat.Processors.Imgur {

    /// <summary>
    /// Represents a class that has the ability to display imgur data.
    /// </summary>
    public interface IImgurViewer {
        /// <summary>
        /// Occurs when a thumbnail is clicked.
        /// </summary>
        event ThumbnailClickedHandler ThumbnailClicked;

        /// <summary>
        /// Gets or sets the data to be displayed.
        /// </summary>
        BaseImgurData Data { get; set; }
    }
}
