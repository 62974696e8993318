namespace Dratavo.Bindings
{
    /// <summary>
    /// Represents a binding that registered with an <see cref="IBindingManager"/>.
    /// </summary>
    internal interface IBindingManagerBinding
    {
        /// <summary>
        /// Gets a value that indicates whether the binding's target is not alive.
        /// </summary>
        bool IsTargetGarbageCollected { get; }
    }
}
