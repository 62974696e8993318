using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Dratavo.Common.Extensions
{
    public static class AttributeExtensions
    {
        /// <summary>
        /// The types of the assembly that carry <typeparamref name="T"/>.
        /// </summary>
        public static IEnumerable<Type> GetTypesWithAttribute<T>(this Assembly assembly, bool inherit) where T : Attribute
        {
            return assembly.GetTypes().GetTypesWithAttribute<T>(inherit);
        }

        /// <summary>
        /// The types that carry <typeparamref name="T"/>; null entries (types that failed to load) are skipped.
        /// </summary>
        public static IEnumerable<Type> GetTypesWithAttribute<T>(this IEnumerable<Type> types, bool inherit) where T : Attribute
        {
            return types.Where(t => t != null && t.IsDefined(typeof(T), inherit)).ToList();
        }
    }
}
