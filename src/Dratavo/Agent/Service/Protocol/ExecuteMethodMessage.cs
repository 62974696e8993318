/*
 * Message of type "method" with "id" and "args"; the static MessageType supplies that type string
 * without an instance, and ClientSessionId carries no JSON name attribute.
 */
using Newtonsoft.Json;

namespace Dratavo.Agent.Service.Protocol {
    public class ExecuteMethodMessage : MessageBase {
        public override string Type { get { return MessageType(); } }

        [ JsonProperty("id") ]
        public int Id { get; set; }
    
        [ JsonProperty("args") ]
        public object[] Args { get; set; }

        public static string MessageType() {
            return "method";
        }

        public string ClientSessionId { get; set; }
    }
}
