namespace Dratavo.Radium.Desktop.Framework
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using Newtonsoft.Json.Linq;
    
    /// <summary>
    /// Turns loosely typed values, mostly Json.NET tokens and strings, into the types adapters
    /// expect.
    /// </summary>
    public static class TypeConverter
    {
        /// <summary>
        /// Checks run in a fixed order; string parsing comes before the JObject, JValue and
        /// collection branches, so a string is never treated as a character sequence.
        /// </summary>
        public static object ConvertType(object value, Type conversionType)
        {
            try
            {
                // Null, object targets and already compatible values pass through unchanged, so a
                // null value stays null even for value-type targets.
                if(value == null || conversionType == typeof(object) || conversionType.IsAssignableFrom(value.GetType()))
                {
                    return value;
                }

                // Attempt to simply parse if converting to an enumeration type.
                if(conversionType.IsEnum)
                {
                    string source = value as string;
                    if(source != null)
                    {
                        // Case-insensitive, so "muted" and "Muted" parse to the same member.
                        return Enum.Parse(conversionType, source, true);
                    }
                    // Numeric sources map directly to the underlying value, for example 2 to the
                    // member whose value is 2.
                    return Enum.ToObject(conversionType, value);
                }

                // Attempt to simply parse if a string-based source.
                string sourceAsString = value as string;
                if(sourceAsString != null)
                {
                    // Invariant culture keeps parsing independent of the machine's locale, so
                    // "1.5" is read the same everywhere.
                    return TypeDescriptor.GetConverter(conversionType).ConvertFromInvariantString(sourceAsString);
                }
                
                // If attempting to convert from a JObject:
                JObject jObjectSource = value as JObject;
                if(jObjectSource != null)
                {
                    return jObjectSource.ToObject(conversionType);
                }

                // If attempting to convert from a JValue:
                JValue jValueSource = value as JValue;
                if(jValueSource != null)
                {
                    // The JValue is rendered as text and re-entered, so it follows the enum or
                    // string paths above.
                    return ConvertType(jValueSource.ToString(System.Globalization.CultureInfo.InvariantCulture), conversionType);
                }
                
                if(conversionType.IsGenericType)
                {
                    Type genericTypeDefinition = conversionType.GetGenericTypeDefinition();

                    // Support nullable conversions.
                    if(genericTypeDefinition == typeof(Nullable<>))
                    {
                        // Converts to the underlying type; boxing that value makes it assignable
                        // to the nullable target.
                        return Convert.ChangeType(value, new NullableConverter(conversionType).UnderlyingType);
                    }

                   // Handle List<T> specifically.
                    if(genericTypeDefinition == typeof(System.Collections.Generic.List<>))
                    {
                        System.Collections.IEnumerable collection = value as System.Collections.IEnumerable;
                        if(collection != null)
                        {
                            System.Collections.IList list = (System.Collections.IList)Activator.CreateInstance(conversionType);
                            Type sourceType = conversionType.GetGenericArguments()[0];
                            
                            foreach(object item in collection)
                            {
                                JToken itemAsToken = item as JToken;
                                // JSON tokens are passed on as they are, so each element goes
                                // through the JObject or JValue paths.
                                object newStrItem = itemAsToken != null ? (object)itemAsToken : item;
                                list.Add(ConvertType(newStrItem, sourceType));
                            }
                            
                            return list;
                        }
                    }
                }
                
                // Handle IEnumerable sources for array targets; other targets take the simple type convert below.
                {
                    // Check if the source object is a collection, if not, assume it's a single item.
                    System.Collections.IEnumerable enumerable = value as System.Collections.IEnumerable;
                    if(enumerable != null && conversionType.IsArray)
                    {
                        // Convert individual elements, populate and create a new array.
                        object[] items = enumerable.OfType<object>()
                                                   .Select(t => TypeConverter.ConvertType(t, conversionType.GetElementType()))
                                                   .ToArray(); 
                        
                        // Items are converted into an object array first, then copied into a typed
                        // array of the same length.
                        Array array = (Array)Activator.CreateInstance(conversionType, items.Length);
                        Array.Copy(items, array, items.Length);
                        return array;
                    }
                }

                // Default the conversion to a simple type convert.
                return System.Convert.ChangeType(value, conversionType);
            }
            catch(Exception ex)
            {
                // Every failure is rethrown with the value and target type named, keeping the
                // cause as the inner exception.
                throw new Exception(string.Format("Unable to convert value '{0}' to a '{1}'.", value, conversionType.Name), ex);
            }
        }
    }
}
