/*
 * Marks a class, struct, interface or enum with the JsonConverter type to use when it is logged.
 * The converter type is validated at construction and instantiated on demand.
 */
using System;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace Dratavo.Logging
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Enum | AttributeTargets.Interface | AttributeTargets.Struct, AllowMultiple = false)]
    public sealed class LoggingConverterAttribute : Attribute
    {
        private readonly Type _converterType;

        public Type ConverterType => this._converterType;

        /// <summary>
        /// Rejects null, and any type that does not derive from JsonConverter, so that the cast in
        /// CreateJsonConverter holds.
        /// </summary>
        public LoggingConverterAttribute(Type converterType)
        {
            if (converterType == null)
            {
                throw new ArgumentNullException("converterType");
            }

            if (!typeof(JsonConverter).IsAssignableFrom(converterType))
            {
                throw new ArgumentException("Must be a JsonConverter", "converterType");
            }
            this._converterType = converterType;
        }

        /// <summary>
        /// Activator.CreateInstance needs a public parameterless constructor. Any failure is
        /// rethrown as a JsonException naming the converter type, with the cause kept as the inner
        /// exception.
        /// </summary>
        internal JsonConverter CreateJsonConverter()
        {
            try
            {
                return (JsonConverter)Activator.CreateInstance(this.ConverterType);
            }
            catch (Exception innerException)
            {
                throw new JsonException(string.Format("Error creating {0}", this.ConverterType), innerException);
            }
        }
    }
}
