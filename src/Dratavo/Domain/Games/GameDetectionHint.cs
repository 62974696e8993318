namespace Dratavo.Domain.Games
{
    /// <summary>
    /// Game detection hint.
    /// </summary>
    public class GameDetectionHint
    {
        /// <summary>
        /// Gets the game detection hint type.
        /// </summary>
        public GameDetectionHintType HintType { get; private set; }

        /// <summary>
        /// Gets the game detection hint path.
        /// </summary>
        public string HintPath { get; private set; }

        /// <summary>
        /// Gets the game detection key.
        /// </summary>
        public string HintKey { get; private set; }

        /// <summary>
        /// Gets the game detection hint options.
        /// </summary>
        public GameDetectionHintOption HintOptions { get; private set; }
    }
}
