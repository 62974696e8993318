/*
 * Contract for running synchronous or asynchronous delegates as Tasks, with one overload taking a
 * cancellation token and one returning a result.
 */
namespace Dratavo.Common.Threading
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    public interface ITaskRunner
    {
        #region Methods

        Task Run(Action action);

        Task Run(Func<Task> action);

        Task Run(Func<Task> action, CancellationToken cancellationToken);

        Task<TResult> Run<TResult>(Func<TResult> func);

        #endregion Methods
    }
}
