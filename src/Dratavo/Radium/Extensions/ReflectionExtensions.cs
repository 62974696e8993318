/*
 * Copies property values by name from one object onto another using reflection. Any pair that
 * can't be read, written or assigned is skipped.
 */
using System;
using System.Reflection;

namespace Dratavo.Radium.Extensions
{
    public static class ReflectionExtensions
    {
        public static void CopyProperties(this object source, object destination)
        {
            if (source == null || destination == null)
                throw new Exception("Source or/and Destination Objects are null");

            var destinationType = destination.GetType();
            var propertyInfos = source.GetType().GetProperties();

            foreach (var sourceProperty in propertyInfos)
            {
                if (!sourceProperty.CanRead)
                    continue;

                var toProperty = destinationType.GetProperty(sourceProperty.Name);

                if (toProperty == null || !toProperty.CanWrite)
                    continue;

                var setMethod = toProperty.GetSetMethod(true);

                // Non-public setters are allowed unless private, so internal or protected setters
                // still receive values; static setters are skipped.
                if (setMethod == null || setMethod.IsPrivate || (setMethod.Attributes & MethodAttributes.Static) > 0)
                    continue;

                // Only type-compatible pairs are copied: List<int> into IEnumerable<int> is
                // copied, but int into long is skipped because IsAssignableFrom ignores numeric
                // conversions.
                if (!toProperty.PropertyType.IsAssignableFrom(sourceProperty.PropertyType))
                    continue;

                toProperty.SetValue(destination, sourceProperty.GetValue(source, null), null);
            }
        }
    }
}
