using System;
using System.Collections.Generic;
using Dratavo.Common;

namespace Dratavo.Radium.Collections
{
    /// <summary>
    /// Comparer which places default values before other values.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class DefaultValueComparer<T> : IComparer<T>
    {
        /// <summary>
        /// Lazy creates one shared instance per closed type on first use, with thread-safe
        /// initialization.
        /// </summary>
        private static readonly Lazy<DefaultValueComparer<T>> _default = new Lazy<DefaultValueComparer<T>>();

        /// <summary>
        /// Gets the default object comparer.
        /// </summary>
        public static DefaultValueComparer<T> Default
        {
            get { return _default.Value; }
        }


        /// <summary>
        /// Compares two values and returns an indication of their relative sort order.
        /// </summary>
        /// <returns>
        /// Less than zero if <paramref name="x"/> is less than <paramref name="y"/>.Zero if <paramref name="x"/> and <paramref name="y"/> are equal.Greater than zero if <paramref name="x"/> is greater than <paramref name="y"/>.
        /// </returns>
        /// <param name="x">The first object to compare.</param><param name="y">The second object to compare.</param>
        public int Compare(T x, T y)
        {
            // Default values sort first; for example null strings or 0 for int come before any
            // other value.
            var xDefault = Utility.IsDefaultValue(x);
            var yDefault = Utility.IsDefaultValue(y);
            if (xDefault && !yDefault)
            {
                return -1;
            }
            if (!xDefault && yDefault)
            {
                return 1;
            }
            // Two default values, or two non-default values, always compare as equal, so this
            // comparer does not order non-default values among themselves.
            return 0;
        }


    }
}
