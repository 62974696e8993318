/*
 * Outgoing event message, serialized with type "event", the event name and its payload under
 * "data".
 */
using Newtonsoft.Json;

namespace Dratavo.Agent.Service.Protocol {
    public class EventMessage : MessageBase {
        public override string Type { get { return "event"; } }

        [ JsonProperty("data") ]
        public object Data { get; set; }
    }
}
