namespace Dratavo.Radium.Collections {

    /// <summary>
    /// Represents a comparer method for items, similar to <see cref="System.Collections.Generic.IComparer{T}"/>.
    /// </summary>
    /// <typeparam name="T">
    /// The type of the item being compared.
    /// </typeparam>
    /// <param name="item1">
    /// The first item to be compared.
    /// </param>
    /// <param name="item2">
    /// The second item to be compared.
    /// </param>
    /// <returns>
    /// <para>
    /// Value
    /// <para>
    /// - 1         item1 is greater than item2.
    /// </para>
    /// <para>
    /// - 0         item1 is equal to item2.
    /// </para>
    /// <para>
    /// - -1        item1 is less than item2.
    /// </para>
    /// </para>
    /// </returns>
    public delegate int ItemComparer<in T>(T item1, T item2);
}
