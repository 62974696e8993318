using System;
using System.Threading;

namespace Dratavo.Domain.Operation
{
    /// <summary>
    /// A cancellation token that never cancels
    /// </summary>
    public class NullCancellationToken : ICancellationToken
    {
        /// <summary>
        /// Gets whether or not a cancellation has been requested.
        /// Always false.
        /// </summary>
        public bool IsCancellationRequested => false;

        /// <summary>
        /// Does nothing.
        /// </summary>
        public void Cancel()
        {
        }

        /// <summary>
        /// Does nothing.
        /// </summary>
        public void CheckCancellation()
        {
        }

        /// <summary>
        /// Gets a .NET native object to represent the cancellation token
        /// using CancellationToken.None.
        /// </summary>
        public CancellationToken GetCancellationTokenObject()
        {
            // CancellationToken.None can never be cancelled, so callbacks registered on it never
            // run. This matches Cancel and RegisterCancellation doing nothing here.
            return CancellationToken.None;
        }

        /// <summary>
        /// Does nothing.
        /// </summary>
        public void RegisterCancellation(Action callback)
        {
        }
    }
}
