/*
 * Contract for queuing synchronous or asynchronous work, with or without a result, each returning
 * a Task.
 */
namespace Dratavo.Common.Threading
{
    using System;
    using System.Threading.Tasks;

    public interface ISerialQueue
    {
        Task Enqueue(Action action);

        Task<T> Enqueue<T>(Func<T> function);

        Task Enqueue(Func<Task> asyncAction);

        Task<T> Enqueue<T>(Func<Task<T>> asyncFunction);
    }
}
