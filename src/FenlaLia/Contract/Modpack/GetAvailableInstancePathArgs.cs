using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace FenlaLia.Contract.Modpack
{
    /// <summary>
    /// Args for attempting to find an available instance path
    /// </summary>
    public class GetAvailableInstancePathArgs
    {
        /// <summary>
        /// Id of the modpack's game that the file resides
        /// </summary>
        public int GameId { get; set; }

        /// <summary>
        /// The target parent directory of the new instance folder
        /// </summary>
        public string ParentDir { get; set; }

        /// <summary>
        /// Name of the mod pack
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Takes a JObject or a JSON string. Any other input, or malformed JSON, is rethrown with
        /// this type named in the message.
        /// </summary>
        public static GetAvailableInstancePathArgs FromJson(object json) {
            try {
                if(json is JObject obj) {
                    return obj.ToObject<GetAvailableInstancePathArgs>();
                } else {
                    return JsonConvert.DeserializeObject<GetAvailableInstancePathArgs>((string)json);
                }
            } catch (Exception e) {
                throw new Exception("Unable to parse GetAvailableInstancePathArgs", e);
            }
        }
    }
}
