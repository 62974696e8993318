/*
 * Json.NET converter for List<string> that also accepts a bare JSON string and turns it into a
 * one-item list. Arrays go through normal deserialization. Writing is left to the serializer's
 * default.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Dratavo.Radium.Addons.Models
{
    public class FilterStringConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(List<string>);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A scalar such as "WoW" becomes ["wow"]. Only this single-string path lowercases;
            // array items keep their case.
            if (reader.ValueType == typeof(string))
                return new List<string>() { reader.Value.ToString().ToLower() };
            else
                return serializer.Deserialize<List<string>>(reader);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value);
        }
    }
}
