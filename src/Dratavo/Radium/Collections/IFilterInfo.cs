namespace Dratavo.Radium.Collections {
    /// <summary>
    /// Defines a type that contains information about filtering.
    /// </summary>
    /// <typeparam name="T">
    /// The type being filtered.
    /// </typeparam>
    public interface IFilterInfo<in T> {
        /// <summary>
        /// Gets the filter.
        /// </summary>
        ItemFilter<T> Filter {
            // Returns true to keep an item; because T is contravariant, a base-type filter serves
            // derived items.
            get;
        }

        /// <summary>
        /// Gets the properties that trigger a refresh of the filtered list.
        /// </summary>
        string[] FilterProperties {
            get;
        }
    }
}
