using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Dratavo.Common;
using Dratavo.Common.Extensions;
using Dratavo.Logging;
using Dratavo.Radium.Collections;

namespace Dratavo.Radium.Collections
{
    /// <summary>
    /// Easy sort information for easier data/object sorting.
    /// </summary>
    /// <typeparam name="T">Item type.</typeparam>
    public class EasySortInfo<T> : ISortInfo<T>
    {
        /// <summary>
        /// Part of sort information for each property.
        /// </summary>
        private interface ISortPart : IComparer<T>
        {
            /// <summary>
            /// Sort direction
            /// </summary>
            SortDirection Direction
            {
                get;
            }

            /// <summary>
            /// Sorting property name
            /// </summary>
            string PropertyName
            {
                get;
            }
        }

        /// <summary>
        /// Sorting information and settings
        /// </summary>
        private class SortPart<TValue> : ISortPart
        {
            /// <summary>
            /// Value getter
            /// </summary>
            private readonly Func<T, TValue> _getter;

            private readonly SortDirection _direction;
            private readonly IComparer<TValue> _valueComparer;
            private readonly string _propertyName;

            public SortPart(Expression<Func<T, TValue>> propertyGetter, SortDirection direction, IComparer<TValue> valueComparer)
            {
                if (propertyGetter == null)
                {
                    throw new ArgumentNullException("propertyGetter");
                }
                if (valueComparer== null)
                {
                    throw new ArgumentNullException("valueComparer");
                }
                // The expression is compiled once here, so each comparison calls a delegate
                // instead of evaluating the expression tree.
                _getter = propertyGetter.Compile();
                _direction = direction;
                _valueComparer = valueComparer;
                // The name is taken from the same expression, so the listed property always
                // matches the getter that is used.
                _propertyName = propertyGetter.ParsePropertyName();
            }

            public SortDirection Direction
            {
                get { return _direction; }
            }

            public string PropertyName
            {
                get { return _propertyName; }
            }

            private bool IsDescending
            {
                get { return (_direction == SortDirection.Descending); }
            }

            public int Compare(T item1, T item2)
            {
                // Both values are read before the comparer runs, so an exception thrown by the
                // getter is not routed through the catch below.
                var value1 = _getter(item1);
                var value2 = _getter(item2);
                try
                {
                    // The value comparer sees raw values in their natural order; direction is
                    // applied only to its result.
                    var result = _valueComparer.Compare(value1, value2);
                    // Descending flips the sign, so a result of 3 becomes -3 and equal values stay
                    // at 0.
                    return (IsDescending) ? ReverseValue(result) : result;
                }
                catch (Exception)
                {
                    // The exception is rethrown unchanged, keeping its original stack trace for
                    // the caller.
                    throw;
                }
            }

            private static int ReverseValue(int value)
            {
                return value*-1;
            }
        }

        /// <summary>
        /// Sort with parts.
        /// </summary>
        private class ComplexSortPart : IComparer<T>
        {
            /// <summary>
            /// Parts to sort with by this object
            /// </summary>
            private readonly List<ISortPart> _parts;

            /// <summary>
            /// Kept in step with the parts list so the names have the same order as the sort keys.
            /// </summary>
            private string[] _propertyNames;

            public ComplexSortPart()
            {
                _parts = new List<ISortPart>();
                _propertyNames = new string[0];
            }

            public void Add(ISortPart sortPart)
            {
                _parts.Add(sortPart);
                // A new array is built on every add, so arrays returned earlier by PropertyNames
                // keep their old contents.
                _propertyNames = _propertyNames.ConcatItem(sortPart.PropertyName).ToArray();
            }

            public string[] PropertyNames
            {
                get { return _propertyNames; }
            }

            public int Compare(T item1, T item2)
            {
                // Check if sorting is neccessary
                if (!_parts.Any())
                {
                    return 0;
                }
                // Parts are applied in the order they were added; a later part only breaks ties
                // left by the earlier ones.
                foreach (var sortPart in _parts)
                {
                    var result = sortPart.Compare(item1, item2);
                    if (result != 0)
                    {
                        return result;
                    }
                }
                // Items equal on every part compare as 0, so their final order depends on whether
                // the sort algorithm used is stable.
                return 0;
            }
        }

        /// <summary>
        /// Sort information
        /// </summary>
        private readonly ComplexSortPart sortPart;

        /// <summary>
        /// Initializes a new instance for the <see cref="EasySortInfo{T}"/> class.
        /// </summary>
        public EasySortInfo()
        {
            sortPart = new ComplexSortPart();
        }

        private static IComparer<TValue> GetDefaultValueSortComparer<TValue>()
        {
            // Strings get a culture-invariant, case-insensitive order, so "apple" and "Apple" tie
            // and fall through to the next part.
            if (typeof(TValue) == typeof(string))
            {
                return (IComparer<TValue>)StringComparer.InvariantCultureIgnoreCase;
            }
            return GetDefaultValueComparer<TValue>();
        }

        private static IComparer<TValue> GetDefaultValueComparer<TValue>()
        {
            // Only the non-generic IComparable is checked; a type that implements only
            // IComparable<T> still falls back here.
            if (!CanCompare<TValue>())
            {
                // The fallback only separates default values from non-default ones, so all other
                // values tie on this part.
                Logger.Warn(string.Format("Unable to use {0}\r\nFalling back to {1}", typeof(TValue).Name,
                    typeof(DefaultValueComparer<TValue>).Name));
                return DefaultValueComparer<TValue>.Default;
            }
            return Comparer<TValue>.Default;
        }

        private static bool CanCompare<TValue>()
        {
            return typeof(IComparable).IsAssignableFrom(Nullable.GetUnderlyingType(typeof(TValue)) ?? typeof(TValue));
        }

        /// <summary>
        /// Gets comparer for the objects to sort with.
        /// </summary>
        public IComparer<T> SortComparer
        {
            get { return sortPart; }
        }

        /// <summary>
        /// Gets the sorting direction based on last added sorting information.
        /// </summary>
        public SortDirection SortDirection
        {
            // This always reports ascending; the real direction of each part is already folded
            // into SortComparer.
            get { return SortDirection.Ascending; }
        }

        /// <summary>
        /// Gets all getter property names
        /// </summary>
        public string[] SortProperties
        {
            get { return sortPart.PropertyNames; }
        }

        /// <summary>
        /// Add new sorting property
        /// </summary>
        /// <typeparam name="TValue">Sorting value type.</typeparam>
        /// <param name="propertyGetter">Sorting property getter.</param>
        /// <returns>Returns itself.</returns>
        /// <exception cref="ArgumentNullException">Property getter was not defined.</exception>
        public EasySortInfo<T> Add<TValue>(Expression<Func<T, TValue>> propertyGetter)
        {
            return Add(propertyGetter, SortDirection.Ascending, GetDefaultValueSortComparer<TValue>());
        }

        /// <summary>
        /// Add new sorting property
        /// </summary>
        /// <typeparam name="TValue">Sorting value type.</typeparam>
        /// <param name="propertyGetter">Sorting property getter.</param>
        /// <param name="valueComparer">The object for sorting values.</param>
        /// <returns>Returns itself.</returns>
        /// <exception cref="ArgumentNullException">Property getter was not defined.</exception>
        public EasySortInfo<T> Add<TValue>(Expression<Func<T, TValue>> propertyGetter, ItemComparer<TValue> valueComparer)
        {
            // The delegate is wrapped without a null check here, so a null delegate only fails
            // when a comparison runs.
            return Add(propertyGetter, SortDirection.Ascending, new AnonymousComparer<TValue>((i1, i2) => valueComparer(i1, i2)));
        }

        /// <summary>
        /// Add new sorting property
        /// </summary>
        /// <typeparam name="TValue">Sorting value type.</typeparam>
        /// <param name="propertyGetter">Sorting property getter.</param>
        /// <param name="valueComparer">The object for sorting values.</param>
        /// <returns>Returns itself.</returns>
        /// <exception cref="ArgumentNullException">Property getter was not defined.</exception>
        public EasySortInfo<T> Add<TValue>(Expression<Func<T, TValue>> propertyGetter, IComparer<TValue> valueComparer)
        {
            return Add(propertyGetter, SortDirection.Ascending, valueComparer);
        }

        /// <summary>
        /// Add new sorting property
        /// </summary>
        /// <typeparam name="TValue">Sorting value type.</typeparam>
        /// <param name="propertyGetter">Sorting property getter.</param>
        /// <param name="sortDirection">The sort direction.</param>
        /// <returns>Returns itself.</returns>
        /// <exception cref="ArgumentNullException">Property getter was not defined.</exception>
        public EasySortInfo<T> Add<TValue>(Expression<Func<T, TValue>> propertyGetter, SortDirection sortDirection)
        {
            return Add(propertyGetter, sortDirection, GetDefaultValueSortComparer<TValue>());
        }

        /// <summary>
        /// Add new sorting property
        /// </summary>
        /// <typeparam name="TValue">Sorting value type.</typeparam>
        /// <param name="propertyGetter">Sorting property getter.</param>
        /// <param name="sortDirection">The sort direction.</param>
        /// <param name="valueComparer">The object for sorting values.</param>
        /// <returns>Returns itself.</returns>
        /// <exception cref="ArgumentNullException">Property getter was not defined.</exception>
        public EasySortInfo<T> Add<TValue>(Expression<Func<T, TValue>> propertyGetter, SortDirection sortDirection, ItemComparer<TValue> valueComparer)
        {
            return Add(propertyGetter, sortDirection, new AnonymousComparer<TValue>((i1, i2) => valueComparer(i1, i2)));
        }

        /// <summary>
        /// Add new sorting property
        /// </summary>
        /// <typeparam name="TValue">Sorting value type.</typeparam>
        /// <param name="propertyGetter">Sorting property getter.</param>
        /// <param name="sortDirection">The sort direction.</param>
        /// <param name="valueComparer">The object for sorting values.</param>
        /// <returns>Returns itself.</returns>
        /// <exception cref="ArgumentNullException">Property getter was not defined.</exception>
        public EasySortInfo<T> Add<TValue>(Expression<Func<T, TValue>> propertyGetter, SortDirection sortDirection, IComparer<TValue> valueComparer)
        {
            // Parts cannot be removed, and the same property added twice is listed twice in
            // SortProperties.
            sortPart.Add(new SortPart<TValue>(propertyGetter, sortDirection, valueComparer));
            return this;
        }
    }
}
