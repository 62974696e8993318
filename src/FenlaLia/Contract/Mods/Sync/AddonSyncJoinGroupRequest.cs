using FenlaLia.Contract;
using FenlaLia.Contract.Games.Instance;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace FenlaLia.Contract.Mods.Sync
{
    public class AddonSyncJoinGroupRequest : BaseGameInstanceRequest<AddonSyncJoinGroupRequest>, IGameInstanceRequestId
    {
        /// <summary>
        /// The unique GUID for the game install, use the key returned from the api to get the game profile id
        /// </summary>
        [JsonProperty("gameInstanceGuid")]
        public string GameInstanceGuid { get; set; }

        /// <summary>
        /// The group id to join
        /// </summary>
        [JsonProperty("groupId")]
        public int GroupId { get; set; }

        /// <summary>
        /// Whether to apply the snapshot of the groups current addons 
        /// </summary>
        [JsonProperty("applySnapshot", NullValueHandling = NullValueHandling.Ignore)]
        public bool? ApplySnapshot { get; set; }

        /// <summary>
        /// Builds the request through the base parser and then always overwrites GroupId with the
        /// argument. A "groupId" present in the JSON is therefore ignored.
        /// </summary>
        public static AddonSyncJoinGroupRequest FromJson(object json, string guid, int groupId)
        {
            // The guid is passed to the base parser; how it is applied there is not set in this
            // class.
            var requestArgs = BaseGameInstanceRequest<AddonSyncJoinGroupRequest>.FromJson(json, guid);
            requestArgs.GroupId = groupId;

            return requestArgs;
        }
    }
}
