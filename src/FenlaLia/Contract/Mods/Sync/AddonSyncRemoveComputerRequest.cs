using FenlaLia.Contract;
using FenlaLia.Contract.Games.Instance;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace FenlaLia.Contract.Mods.Sync
{
    /// <summary>
    /// Removes one computer, identified by ComputerGuid, from the sync setup of the game instance
    /// GameInstanceGuid.
    /// </summary>
    public class AddonSyncRemoveComputerRequest : BaseGameInstanceRequest<AddonSyncRemoveComputerRequest>, IGameInstanceRequestId
    {
        /// <summary>
        /// The unique GUID for the game install, use the key returned from the api to get the game profile id
        /// </summary>
        [JsonProperty("gameInstanceGuid")]
        public string GameInstanceGuid { get; set; }

        /// <summary>
        /// The computer to remove
        /// </summary>
        [JsonProperty("computerGuid")]
        public string ComputerGuid { get; set; }
    }
}
