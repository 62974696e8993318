using System;
using System.Reflection;

namespace Dratavo.Common
{
    public static class SafeReadOnlyDictionaryExtensions
    {
        /// <summary>
        /// Whether the member carries <typeparamref name="T"/> (with <paramref name="inherit"/>, also
        /// from the member it overrides).
        /// </summary>
        public static bool HasAttribute<T>(this MemberInfo member, bool inherit) where T : Attribute
        {
            return Attribute.IsDefined(member, typeof(T), inherit);
        }
    }
}
