using System;

namespace Dratavo.Radium.Collections
{
    /// <summary>
    /// Provides information how to perform filtering for specific type of objects.
    /// </summary>
    /// <typeparam name="T">Type of objects.</typeparam>
    public struct FilterInfo<T> : IFilterInfo<T>
    {
        private readonly ItemFilter<T> _filter;
        private readonly string[] _filterProperties;

        /// <summary>
        /// Initializes a new instance of the <see cref="FilterInfo{T}"/> class.
        /// </summary>
        /// <param name="filter">Function which uses passed value to filter items in the data source.</param>
        /// <param name="filterProperties">Identifiers of filterable properties.</param>
        public FilterInfo(ItemFilter<T> filter, string[] filterProperties)
        {
            // Neither argument is checked; a default instance of this struct has a null filter and
            // a null property array.
            _filter = filter;
            _filterProperties = filterProperties;
        }

        /// <summary>
        /// Gets the delegate which can be used to check if item should be visible.
        /// </summary>
        public ItemFilter<T> Filter
        {
            // May be null, either when null was passed in or when the struct was never
            // constructed.
            get { return _filter; }
        }

        /// <summary>
        /// Gets properties which can be used for filtering.
        /// </summary>
        public string[] FilterProperties
        {
            // The caller's array is returned as is, so changes made through it are visible to
            // every holder of this struct.
            get { return _filterProperties; }
        }
    }
}
