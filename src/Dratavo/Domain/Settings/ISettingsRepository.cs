using Dratavo.Domain.Settings.Global;
using System.Collections.Generic;

namespace Dratavo.Domain.Settings
{
    /// <summary>
    /// Provides IO access for the local settings file.
    /// </summary>
    public interface ISettingsRepository
    {
        /// <summary>
        /// Initialize the settings repository.
        /// </summary>
        /// <param name="globalSettings">The global settings which are created prior to this call.</param>
        /// <param name="gameSettings">All game specific settings which are created prior to this call.</param>
        void Initialize(GlobalSettings globalSettings, IEnumerable<GameSettings> gameSettings);

        /// <summary>
        /// Phasing flags such as experiments, campaigns, etc.
        /// </summary>
        PhasingSettings PhasingSettings { get; }
        /// <summary>
        /// The properties below are only valid once Initialize has run.
        /// </summary>
        AppProperties AppProperties { get; }
        CommunicationSettings CommunicationSettings { get; }
        AdvancedSettings AdvancedSettings { get; set; }
        /// <summary>
        /// Contains configuration values used to manage the application's file/image caches
        /// </summary>
        CacheSettings CacheSettings { get; }

        /// <summary>
        /// Gets a game specific setting by game ID.
        /// </summary>
        /// <param name="gameID">The game ID to find settings for.</param>
        /// <returns></returns>
        GameSettings GetGameSettings(int gameID);

        /// <summary>
        /// Save and update game instance changes to disk.
        /// </summary>
        /// <param name="gameSettings">The <see cref="GameSettings"/> collection to update.</param>
        void UpsertGameSettings(IEnumerable<GameSettings> gameSettings);

        /// <summary>
        /// Null when the user has not chosen yet.
        /// </summary>
        bool? SendModpackStats { get; }
        /// <summary>
        /// Null when no stats event has been sent yet.
        /// </summary>
        System.DateTime? LastModpackStatsEventDate { get; }
    }
}
