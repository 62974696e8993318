/*
 * Message serialized with type "callback" that carries a numeric id and any value under "result".
 */
using Newtonsoft.Json;

namespace Dratavo.Plugin.Host.Protocol
{
    public class MethodCallbackMessage : MessageBase
    {
        public override string Type => "callback";

        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("result")]
        public object result { get; set; }
    }
}
