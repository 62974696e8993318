using System.Collections.Generic;

namespace Dratavo.Radium.Collections {
    /// <summary>
    /// Defines a type that contains information about sorting.
    /// </summary>
    /// <typeparam name="T">
    /// The type being sorted.
    /// </typeparam>
    public interface ISortInfo<in T> {
        /// <summary>
        /// Gets the comparer used to sort the items.
        /// </summary>
        IComparer<T> SortComparer {
            // T is contravariant, so a comparer written for a base type also sorts derived items.
            get;
        }

        /// <summary>
        /// Gets the sort direction.
        /// </summary>
        SortDirection SortDirection {
            // Ascending is zero, so it is the default direction.
            get;
        }

        /// <summary>
        /// Gets the properties that trigger a refresh of the sorted list.
        /// </summary>
        string[] SortProperties {
            get;
        }
    }
}
