namespace Dratavo.Radium.Chat.Processors.Imgur {
    /// <summary>
    /// Represents the method that will handle a thumbnail clicked event.
    /// </summary>
    /// <param name="data">
    /// The imgur data that was clicked.
    /// </param>
    /// <param name="image">
    /// The image that was clicked.
    /// </param>
    public delegate void ThumbnailClickedHandler(BaseImgurData data, ImgurImage image);
}
