using FenlaLia.Contract;
using FenlaLia.Contract.Games.Instance;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace FenlaLia.Contract.Mods.Sync
{
    /// <summary>
    /// Sync preferences update. NullValueHandling.Ignore only affects GameInstanceGuid. The four
    /// bools can never be null, so they are always sent, and an unset flag goes out as false rather
    /// than being left out.
    /// </summary>
    public class AddonSyncUpdatePreferencesRequest : BaseGameInstanceRequest<AddonSyncUpdatePreferencesRequest>, IGameInstanceRequestId
    {

        /// <summary>
        /// The unique GUID for the game install, use the key returned from the api to get the game profile id
        /// </summary>
        [JsonProperty("gameInstanceGuid", NullValueHandling = NullValueHandling.Ignore)]
        public string GameInstanceGuid { get; set; }

        /// <summary>
        /// Is Syncing Enabled?
        /// </summary>
        [JsonProperty("isEnabled", NullValueHandling = NullValueHandling.Ignore)]
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Whether to backup savedvariables before syncing
        /// </summary>
        [JsonProperty("shouldBackupSavedVariables", NullValueHandling = NullValueHandling.Ignore)]
        public bool ShouldBackupSavedVariables { get; set; }

        /// <summary>
        /// Whether to automatically sync
        /// </summary>
        [JsonProperty("shouldAutoSync", NullValueHandling = NullValueHandling.Ignore)]
        public bool ShouldAutoSync { get; set; }

        /// <summary>
        /// Whether to automatically delete unused addon files
        /// </summary>
        [JsonProperty("shouldAutoDelete", NullValueHandling = NullValueHandling.Ignore)]
        public bool ShouldAutoDelete { get; set; }
    }
}
