namespace Dratavo.Radium.Collections {

    /// <summary>
    /// Represents the sort direction of an object.
    /// </summary>
    public enum SortDirection {
        /// <summary>
        /// 1 to 10.
        /// </summary>
        Ascending,

        /// <summary>
        /// 10 to 1.
        /// </summary>
        Descending
    }
}
