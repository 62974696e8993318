/*
 * Message serialized with type "event" that carries any JSON data payload.
 */
using Newtonsoft.Json;

namespace Dratavo.Plugin.Host.Protocol
{
    public class EventMessage : MessageBase
    {
        public override string Type => "event";

        [JsonProperty("data")]
        public object Data { get; set; }
    }
}
