using System;
using System.Net;
using Newtonsoft.Json;

namespace Dratavo.Radium
{
    /// <summary>
    /// Writes an IPAddress as its string form and reads it back (Json.NET cannot serialize IPAddress
    /// by itself).
    /// </summary>
    public class IPAddressConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(IPAddress).IsAssignableFrom(objectType);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(value.ToString());
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return reader.TokenType == JsonToken.Null ? null : IPAddress.Parse((string)reader.Value);
        }
    }
}
