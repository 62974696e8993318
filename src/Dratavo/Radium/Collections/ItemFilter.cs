namespace Dratavo.Radium.Collections {

    /// <summary>
    /// Represents a filter method for items.
    /// </summary>
    /// <typeparam name="T">
    /// The type of the item being filtered.
    /// </typeparam>
    /// <param name="item">
    /// The item to be filtered.
    /// </param>
    /// <returns>
    /// True if the result should be included, false if the result should be excluded.
    /// </returns>
    public delegate bool ItemFilter<in T>(T item);
}
