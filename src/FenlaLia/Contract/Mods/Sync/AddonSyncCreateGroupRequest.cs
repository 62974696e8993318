using FenlaLia.Contract;
using FenlaLia.Contract.Games.Instance;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace FenlaLia.Contract.Mods.Sync
{
    /// <summary>
    /// Request to create a sync group. GameInstanceGuid is serialized as "gameInstanceGuid" and
    /// Name as "name", even when either is null.
    /// </summary>
    public class AddonSyncCreateGroupRequest : BaseGameInstanceRequest<AddonSyncCreateGroupRequest>, IGameInstanceRequestId
    {
        /// <summary>
        /// The unique GUID for the game install, use the key returned from the api to get the game profile id
        /// </summary>
        [JsonProperty("gameInstanceGuid")]
        public string GameInstanceGuid { get; set; }

        /// <summary>
        /// The name of the sync profile to create
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
