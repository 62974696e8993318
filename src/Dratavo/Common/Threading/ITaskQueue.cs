namespace Dratavo.Common.Threading
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Simple serial queue implementation, wrapped into an interface to
    /// make the implementation interchangeable.
    /// </summary>
    public interface ITaskQueue
    {
        /// <summary>
        /// Enqueues a generic task to be completed asynchronously.
        /// </summary>
        /// <returns>A guid identifying the newly queued task.</returns>
        Guid Enqueue(Func<Task> task);

        /// <summary>
        /// Enqueues a task to be completed asynchronously, and a new async task that will
        /// wait until the enqueued task is completed with the result.
        /// </summary>
        /// <returns>An async task completed when the queued task is finished.</returns>
        Task RunAsync(Func<Task> task, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Stops the queue by setting the queue to a read-only state that will
        /// ignore new Enqueue calls.
        /// </summary>
        void StopQueue();

        /// <summary>
        /// Cancel a task and remove it from the queue, if it's been enqueued.
        /// </summary>
        /// <returns>true if the task has been cancelled, false if the task has not been cancelled, or does not exist in the queue.</returns>
        bool CancelTask(Guid taskId);
    }
}
