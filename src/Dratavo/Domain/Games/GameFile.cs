namespace Dratavo.Domain.Games
{
    /// <summary>
    /// Data for a file that the game uses.
    /// </summary>
    public class GameFile
    {
        /// <summary>
        /// Gets the id of the GameFile record.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets the game id that this file is used with.
        /// </summary>
        public int GameId { get; set; }

        /// <summary>
        /// We don't intend this to be shown to the user
        /// It should just terminate the file discovery
        /// if the file isn't found.
        /// </summary>
        public bool IsRequired { get; set; }

        /// <summary>
        /// Gets the file name of the GameFile.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Gets the file type of this game file.
        /// </summary>
        public GameFileType FileType { get; set; }

        /// <summary>
        /// Gets the platform type for this game file.
        /// </summary>
        public GamePlatformType PlatformType { get; set; }
    }
}
