/*
 * Tells whether a value equals its type's default, such as null, 0 or false, using the type's
 * default equality comparer.
 */
using System.Collections.Generic;

namespace Dratavo.Common
{
    public static class Utility
    {
        public static bool IsDefaultValue<T>(T value)
        {
            return EqualityComparer<T>.Default.Equals(value, default(T));
        }
    }
}
