namespace Dratavo.Radium.Collections
{
    /// <summary>
    /// IReadOnlyList defines a contract for executing read-only operations on a collection of type T.
    /// </summary>
    /// <typeparam name="T">A specific type of objects.</typeparam>
    public interface IReadOnlyList<out T> : IReadOnlyCollection<T>
    {
        /// <summary>
        /// Gets the element at the specified index in the read-only list.
        /// </summary>
        /// <returns>The element at the specified index in the read-only list.</returns>
        /// <param name="index">The zero-based index of the element to get. </param>
        T this[int index] { get; }
    }
}
