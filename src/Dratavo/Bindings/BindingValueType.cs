namespace Dratavo.Bindings
{
    /// <summary>
    /// Indicates whether this event is a result of a target being null or having an exception thrown.
    /// </summary>
    public enum BindingValueType
    {
        /// <summary>
        /// An ordinary value, produced with neither a null target nor a suppressed exception.
        /// </summary>
        Value,

        /// <summary>
        /// The target is null and <see cref="BindingManager.UpdateOnTargetNull"/> is <c>false</c>.
        /// </summary>
        TargetNull,

        /// <summary>
        /// An exception occurred and <see cref="BindingManager.SupressExceptions"/> is <c>true</c>.
        /// </summary>
        Exception
    }
}
