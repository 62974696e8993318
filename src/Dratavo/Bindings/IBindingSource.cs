using System;

namespace Dratavo.Bindings
{
    /// <summary>
    /// Represents a source emitting new values, and can weak-reference the receiving <see cref="IBindingTarget{T}"/>.
    /// </summary>
    /// <typeparam name="T">The type of the emitted object.</typeparam>
    public interface IBindingSourceBase<out T>
    {
        /// <summary>
        /// Occurs when the bound property's value changes.
        /// </summary>
        event Action<T> ValueChanged;

        /// <summary>
        /// Free-form text used to identify the source in diagnostic output.
        /// </summary>
        string DebugInfo { get; }
    }

    public interface IBindingSource<out T> : IBindingSourceBase<T>
    {
        /// <summary>
        /// The current value, so a target can be filled without waiting for ValueChanged to fire.
        /// </summary>
        T LatestValue { get; }
    }
}
