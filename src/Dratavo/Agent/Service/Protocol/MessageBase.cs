/*
 * Base for protocol messages: each subclass fixes the "type" value, and all share "name".
 */
using Newtonsoft.Json;

namespace Dratavo.Agent.Service.Protocol {
    public abstract class MessageBase {
        [ JsonProperty("type") ]
        public abstract string Type { get; }

        [ JsonProperty("name") ]
        public string Name { get; set; }
    }
}
