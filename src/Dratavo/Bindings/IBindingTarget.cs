namespace Dratavo.Bindings
{
    /// <summary>
    /// Represents a target waiting for new values, and can weak-reference the instance.
    /// </summary>
    /// <typeparam name="T">The type of the received object.</typeparam>
    public interface IBindingTarget<in T>
    {
        /// <summary>
        /// Receives the new value.
        /// </summary>
        bool OnValueChanged(T value);

        /// <summary>
        /// Free-form text used to identify the target in diagnostic output.
        /// </summary>
        string DebugInfo { get; }
    }
}
