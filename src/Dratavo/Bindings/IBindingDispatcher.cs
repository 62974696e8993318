using System;

namespace Dratavo.Bindings
{
    /// <summary>
    /// Represents a dispatcher that allows you to dispatch operations to a UI thread.
    /// </summary>
    public interface IBindingDispatcher
    {
        /// <summary>
        /// Dispatches the operation to the UI thread and blocks until operation has completed.
        /// </summary>
        T Invoke<T>(Func<T> operationToDispatch);

        /// <summary>
        /// Dispatches the operation to the UI thread without blocking.
        /// </summary>
        void BeginInvoke(Action operationToDispatch);
    }
}
