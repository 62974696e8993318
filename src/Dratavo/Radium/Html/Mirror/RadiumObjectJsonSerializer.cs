/*
 * Turns objects into compact JSON, writing enums as their names and applying IPAddressConverter.
 * The serialization type only picks which JsonConvert overload is called.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Dratavo.Logging;

namespace Dratavo.Radium.Html.Mirror
{
    public class RadiumObjectJsonSerializer
    {
        private static readonly JsonConverter[] Converters = {
            new StringEnumConverter(),
            new IPAddressConverter()
        };
        
        private static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings {
            Converters = Converters,
            Formatting = Formatting.None
        };
        
        public static string SerializeObject(object data, SerializationType serializationType)
        {
            switch (serializationType)
            {
                // This case passes the shared settings object. Every other value passes the
                // converter array alone, which also writes without indentation.
                case SerializationType.SubstituteRadiumIDsForRadiumObjects:
                    return JsonConvert.SerializeObject(data, SerializerSettings);

                default:
                    return JsonConvert.SerializeObject(data, Converters);
            }
        }
    }
}
