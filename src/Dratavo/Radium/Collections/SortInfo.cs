using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Dratavo.Common.Extensions;

namespace Dratavo.Radium.Collections
{
    /// <summary>
    /// Provides information and behavior how to sort specific type of objects.
    /// </summary>
    /// <typeparam name="T">Type of objects to sort.</typeparam>
    public partial class SortInfo<T> : ISortInfo<T>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SortInfo{T}" /> class.
        /// </summary>
        /// <param name="sortComparer">The comparer which is used for sorting objects.</param>
        /// <param name="sortProperties">Identifiers of sortable properties.</param>
        public SortInfo(ItemComparer<T> sortComparer, params string[] sortProperties)
            : this(sortComparer, SortDirection.Ascending, sortProperties)
        {
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="SortInfo{T}" /> class.
        /// </summary>
        /// <param name="sortComparer">The comparer which is used for sorting objects.</param>
        /// <param name="sortProperties">Identifiers of sortable properties.</param>
        public SortInfo(IComparer<T> sortComparer, params string[] sortProperties)
            : this(sortComparer, SortDirection.Ascending, sortProperties)
        {
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="SortInfo{T}" /> class.
        /// </summary>
        /// <param name="sortComparer">The comparer which is used for sorting objects.</param>
        /// <param name="sortDirection">Sorting direction. Set to <see cref="SortDirection.Descending"/> to reverse sorting.</param>
        /// <param name="sortProperties">Identifiers of sortable properties.</param>
        public SortInfo(IComparer<T> sortComparer, SortDirection sortDirection, params string[] sortProperties)
        {
            // Only the comparer is required; the property list may be empty or null.
            if (sortComparer == null)
            {
                throw new ArgumentNullException("sortComparer");
            }
            // The comparer is stored as given, and the direction is only reported; it is not
            // applied to the comparer's results here.
            _sortComparer = sortComparer;
            _sortDirection = sortDirection;
            // The params array is stored without copying, so a caller passing an explicit array
            // can later change what SortProperties shows.
            _sortProperties = sortProperties;
        }


        /// <summary>
        /// Convert property names from expressions to string array
        /// </summary>
        /// <param name="properties">Selectors for properties</param>
        /// <returns>Returns property names.</returns>
        private static string[] GetPropertyNames(params Expression<Func<T, object>>[] properties)
        {
            // A null selector array gives an empty result instead of an exception; each selector
            // must name a property for ParsePropertyName to read.
            return properties == null ? new string[0] : properties.Select(ExpressionExtension.ParsePropertyName<T>).ToArray();
        }

        private readonly IComparer<T> _sortComparer;
        private readonly SortDirection _sortDirection;
        private readonly string[] _sortProperties;

        /// <summary>
        /// Gets comparer for the objects to sort with.
        /// </summary>
        public IComparer<T> SortComparer
        {
            get { return _sortComparer; }
        }

        /// <summary>
        /// Gets the sorting direction.
        /// </summary>
        public SortDirection SortDirection
        {
            get { return _sortDirection; }
        }

        /// <summary>
        /// Gets all getter property names
        /// </summary>
        public string[] SortProperties
        {
            get { return _sortProperties; }
        }
    }
}
