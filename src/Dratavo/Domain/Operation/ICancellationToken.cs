using System;
using System.Threading;

namespace Dratavo.Domain.Operation
{
    /// <summary>
    /// Propagates notification that an operation should be canceled.
    /// </summary>
    public interface ICancellationToken
    {
        /// <summary>
        /// True when the cancellation has been requested
        /// </summary>
        bool IsCancellationRequested { get; }

        /// <summary>
        /// Wraps an instance of <see cref="System.Threading.CancellationToken"/>
        /// </summary>
        /// <returns><see cref="System.Threading.CancellationToken"/> instance</returns>
        CancellationToken GetCancellationTokenObject();

        /// <summary>
        /// Throws OperationCanceledException if cancellation is requested
        /// </summary>
        void CheckCancellation();

        /// <summary>
        /// Cancel operation
        /// </summary>
        void Cancel();

        /// <summary>
        /// Register cancellation callback
        /// </summary>
        /// <param name="callback">Callback method</param>
        void RegisterCancellation(Action callback);
    }
}
