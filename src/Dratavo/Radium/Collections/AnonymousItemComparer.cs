using System;
using System.Collections.Generic;

namespace Dratavo.Radium.Collections
{
    /// <summary>
    /// Performs comparison based on provided anonymous object.
    /// </summary>
    /// <typeparam name="T">Type of objects to compare.</typeparam>
    public class AnonymousItemComparer<T> : IComparer<T>
    {
        private readonly ItemComparer<T> _comparer;

        /// <summary>
        /// Initializes a new instance of the <see cref="AnonymousItemComparer{T}" /> class.
        /// </summary>
        /// <param name="comparer">The comparer to use.</param>
        public AnonymousItemComparer(ItemComparer<T> comparer)
        {
            // Checked here so a missing delegate fails at construction and not during a later
            // sort.
            if (comparer == null)
            {
                throw new ArgumentNullException("comparer");
            }
            _comparer = comparer;
        }


        /// <summary>
        /// Compares two values and returns an indication of their relative sort order.
        /// </summary>
        /// <returns>
        /// Less than zero if <paramref name="item1" /> is less than <paramref name="item2" />.
        /// Zero if <paramref name="item1" /> and <paramref name="item2" /> are equal.
        /// Greater than zero if <paramref name="item1" /> is greater than <paramref name="item2" />.
        /// </returns>
        /// <param name="item1">The first object to compare.</param><param name="item2">The second object to compare.</param>
        public int Compare(T item1, T item2)
        {
            // The delegate's result is returned unchanged, so it must follow the IComparer sign
            // rules for sorting to work correctly.
            return _comparer(item1, item2);
        }

    }


    /// <summary>
    /// Factory class for developer quick object creation
    /// </summary>
    public class AnonymousItemComparer
    {


        /// <summary>
        /// Create new anonymous comparer
        /// </summary>
        /// <typeparam name="T">Type of objects to compare.</typeparam>
        /// <param name="comparer">The comparer to use.</param>
        /// <returns>Returns newly created comparer.</returns>
        public static AnonymousItemComparer<T> Create<T>(ItemComparer<T> comparer)
        {
            // Type inference from the delegate lets callers skip writing the generic argument; a
            // null delegate throws at once.
            return new AnonymousItemComparer<T>(comparer);
        }

    }
}
