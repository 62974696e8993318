/*
 * Base of the protocol messages: each subclass fixes the serialized type, and all of them share
 * Name.
 */
using Newtonsoft.Json;

namespace Dratavo.Plugin.Host.Protocol
{
    public abstract class MessageBase
    {
        [JsonProperty("type")]
        public abstract string Type { get; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
