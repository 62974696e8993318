using System;
using System.Collections.Generic;
using System.Linq;
using Dratavo.Domain.Settings;
using Dratavo.Domain.Settings.Global;

namespace Dratavo.Radium.Settings
{
    /// <summary>
    /// Container for all of the client settings
    /// </summary>
    /// <inheritdoc cref="ISettingsRepository" />
    internal class SettingsRepository : ISettingsRepository
    {
        /// <summary>
        /// The global settings for the client
        /// </summary>
        private GlobalSettings GlobalSettings { get; set; }

        /// <summary>
        /// The collection of game settings for the client
        /// </summary>
        private IEnumerable<GameSettings> _gameSettings;

        /// <summary>
        /// The Communication Settings for the client
        /// </summary>
        public CommunicationSettings CommunicationSettings => GlobalSettings?.CommunicationSettings;

        /// <summary>
        /// The Phasing Settings for the client
        /// </summary>
        public PhasingSettings PhasingSettings => GlobalSettings?.Phasing;

        /// <summary>
        /// The app properties for the client
        /// </summary>
        public AppProperties AppProperties => GlobalSettings?.AppProperties;

        /// <summary>
        /// The advanced client settings
        /// </summary>
        /// <inheritdoc />
        private AdvancedSettings _advancedSettings;
        /// <summary>
        /// Falls back to a fresh instance built from fixed values whenever no advanced settings
        /// were set, so callers never see null here even before Initialize runs.
        /// </summary>
        public AdvancedSettings AdvancedSettings
        {
            // A new object is built on every read while the field is null, so changes made to the
            // returned fallback are not kept.
            get { return _advancedSettings ?? new AdvancedSettings((ushort)1, (ushort)2); }
            set { _advancedSettings = value; }
        }

        /// <summary>
        /// A list of game ids that are disabled
        /// </summary>
        public IEnumerable<int> DisabledGameIDs => GlobalSettings?.DisabledGameIDs;

        /// <summary>
        /// The cache settings for the client
        /// </summary>
        public CacheSettings CacheSettings => GlobalSettings?.Cache;

        /// <summary>
        /// If true, ModpackOpenedStats events should be created
        /// </summary>
        /// <value>
        /// True to send modpack stats, false to disable modpack stats.
        /// </value>
        public bool? SendModpackStats => GlobalSettings?.SendModpackStats;

        /// <summary>
        /// The last saved date when the modpack opened event was sent
        /// </summary>
        /// <value>
        /// A System.DateTime keeping track of the last saved date when the modpack opened event was sent
        /// </value>
        public DateTime? LastModpackStatsEventDate => GlobalSettings?.LastModpackStatsEventDate;

        /// <summary>
        /// Initialize the class with existing settings
        /// </summary>
        /// <param name="globalSettings"></param>
        /// <param name="gameSettings"></param>
        public void Initialize(GlobalSettings globalSettings, IEnumerable<GameSettings> gameSettings)
        {
            // Every pass-through property above reads through GlobalSettings with ?., so they all
            // return null until this assignment runs.
            GlobalSettings = globalSettings;
            // Assigning a null Advanced value here keeps the getter on its fallback path rather
            // than exposing null.
            AdvancedSettings = globalSettings.Advanced;
            // The sequence is stored as given and enumerated on every lookup; it is not copied.
            _gameSettings = gameSettings;
        }

        /// <summary>
        /// Get the settings for a specific game id
        /// </summary>
        /// <param name="gameID"></param>
        /// <returns></returns>
        public GameSettings GetGameSettings(int gameID)
        {
            // Returns the first match, so a duplicate GameID shadows later entries, and an unknown
            // id gives null. Throws if Initialize has not run, since _gameSettings is still null
            // then.
            return _gameSettings.FirstOrDefault(settings => settings.GameID == gameID);
        }
    }
}
