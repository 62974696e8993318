/*
 * Method-call message serialized with type "method", with a numeric id, an API key and positional
 * arguments.
 */
using Newtonsoft.Json;

namespace Dratavo.Plugin.Host.Protocol
{
    public class ExecuteMethodMessage : MessageBase
    {
        public override string Type => MessageType();

        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("apiKey")]
        public string ApiKey { get; set; }

        [JsonProperty("args")]
        public object[] Args { get; set; }
        public static string MessageType()
        {
            return "method";
        }

        /// <summary>
        /// This property has no JsonProperty attribute, so Json.NET maps it under its own name,
        /// ClientSessionId.
        /// </summary>
        public string ClientSessionId { get; set; }
    }
}
