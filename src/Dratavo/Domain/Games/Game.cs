namespace Dratavo.Domain.Games
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A game.
    /// </summary>
    public class Game
    {
        /// <summary>
        /// Gets the game id.
        /// </summary>
        public int Id { get; private set; }

        /// <summary>
        /// Gets the name of the game.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the date when the game was last modified.
        /// </summary>
        public DateTime DateModified { get; private set; }

        /// <summary>
        /// Gets a list of files that the client should look for.
        /// If the user has any defined files/folders, then that
        /// list is used.
        /// </summary>
        public IEnumerable<GameFile> GameFiles { get; private set; }

        /// <summary>
        /// Gets a list of game detection hints during game install creation.
        /// </summary>
        public IEnumerable<GameDetectionHint> GameDetectionHints { get; private set; }

        /// <summary>
        /// Gets a list of game file parsing rules provided by the servers.
        /// </summary>
        public IEnumerable<GameFileParsingRule> FileParsingRules { get; private set; }

        /// <summary>
        /// Gets a list of category sections for the game.
        /// </summary>
        public IEnumerable<CategorySection> CategorySections { get; private set; }

        /// <summary>
        /// Gets the folder filter used for detecting the starting folder of the game.
        /// </summary>
        public string AddonSettingsFolderFilter { get; private set; }

        /// <summary>
        /// Gets the starting folder to automatically create an install from.
        /// </summary>
        public string AddonSettingsStartingFolder { get; private set; }

        /// <summary>
        /// Gets the file filter used for detecting the information file of the game.
        /// </summary>
        public string AddonSettingsFileFilter { get; private set; }

        /// <summary>
        /// Gets the file removal filter to remove unused files during game install creation.
        /// </summary>
        public string AddonSettingsFileRemovalFilter { get; private set; }

        /// <summary>
        /// Gets a value indicating whether addons are supported.
        /// </summary>
        public bool SupportsAddons { get; private set; }
    }
}
