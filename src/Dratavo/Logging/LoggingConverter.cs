/*
 * Base for write-only Json.NET converters bound to one type T. It checks the incoming value,
 * writes null itself, and hands every non-null T to the subclass's Write.
 */
using System;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;

namespace Dratavo.Logging
{
    public abstract class LoggingConverter<T> : JsonConverter
    {
        /// <summary>
        /// False tells Json.NET not to use this converter when deserializing.
        /// </summary>
        public override bool CanRead => false;

        public override bool CanConvert(Type objectType) => typeof(T).IsAssignableFrom(objectType);

        /// <summary>
        /// A null value throws when T is a value type and becomes a JSON null otherwise. A non-null
        /// value that is not a T throws, naming its runtime type.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                if (typeof(T).IsValueType)
                {
                    throw new JsonSerializationException("Wrong Type: null value type");
                }
            }
            else if (!(value is T))
            {
                throw new JsonSerializationException("Wrong Type: " + value.GetType().FullName);
            }
            if (value == null)
            {
                writer.WriteNull();
                return;
            }
            Write(writer, (T)value, serializer);
        }

        /// <summary>
        /// Called only with a non-null value already cast to T.
        /// </summary>
        protected abstract void Write(JsonWriter writer, T value, JsonSerializer serializer);

        /// <summary>
        /// Reading is not supported; CanRead is false for that reason.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }
    }
}
