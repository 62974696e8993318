using System.Collections.Generic;

namespace Dratavo.Radium.Collections
{
    /// <summary>
    /// IReadOnlyCollection describes a method of classes that wrap a read-only list.
    /// </summary>
    /// <typeparam name="T">Type to be stored within the collection.</typeparam>
    public interface IReadOnlyCollection<out T> : IEnumerable<T>
    {
        /// <summary>
        ///     Gets the item count of the read-only collection.
        /// </summary>
        int Count { get; }
    }
}
