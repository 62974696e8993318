/*
 * Message of type "callback" carrying an integer "id" and a "result" value under those JSON names.
 */
using Newtonsoft.Json;

namespace Dratavo.Agent.Service.Protocol {
    public class MethodCallbackMessage : MessageBase {
        public override string Type { get { return "callback"; } }

        [ JsonProperty("id") ]
        public int Id { get; set; }

        [ JsonProperty("result") ]
        public object result { get; set; }
    }
}
