namespace Dratavo.Bindings
{
    /// <summary>
    /// Represents a binding to a specific source. This object keeps the source object alive.
    /// </summary>
    public interface IBinding
    {
        /// <summary>
        /// Gets a value that indicates whether the binding has an upstream object.
        /// </summary>
        bool IsBound { get; }

        /// <summary>
        /// Links the binding to the upstream object.
        /// </summary>
        ///<param name="deferUpdateTarget">if set to <c>true</c> then call <see cref="UpdateTarget"/> after Bind</param>
        void Bind(bool deferUpdateTarget = false);

        /// <summary>
        /// Unlinks the binding from the upstream object.
        /// </summary>
        void Unbind();

        /// <summary>
        /// Sets the target to the latest value if the value has changed since the last change detected by the <see cref="IBindingManager"/>.
        /// </summary>
        void UpdateTarget();
    }
}
