using System;
using System.Threading.Tasks;

namespace Dratavo.Common.Threading
{
    /// <summary>
    /// Container for using and enqueueing Tasks one after another, ensures that the queue is always utalizing one thread, if threads are avaiable.
    /// </summary>
    public class SerialQueue : ISerialQueue
    {
        /// <summary>
        /// The lock makes checking, chaining and replacing the last task one step, so two callers
        /// never chain onto the same task and run side by side.
        /// </summary>
        private readonly object _locker = new object();

        // A weak pointer to the last task is kept, so it can go out
        // of scope and get garbage collected instead of growing memory usage.
        private readonly System.WeakReference<Task> _lastTask = new System.WeakReference<Task>(null);

        /// <summary>
        /// Enqueue and run the given action
        /// </summary>
        /// <param name="action">Action to enqueue.</param>
        public Task Enqueue(Action action)
        {
            // Wrapped as a Func<bool> so it shares the chaining path of the generic overload.
            return Enqueue(new Func<bool>(() =>
                {
                    action();
                    return true;
                }));
        }

        /// <summary>
        /// Enqueue and run the given function
        /// </summary>
        /// <param name="function">Function to enqueue</param>
        public Task<T> Enqueue<T>(Func<T> function)
        {
            lock (_locker)
            {
                Task<T> task;

                // If there is no previous task, or it has been collected, the item starts at once
                // on the thread pool.
                if (_lastTask.TryGetTarget(out Task target))
                {
                    // The continuation runs whether the previous item succeeded, failed or was
                    // cancelled, so one failure does not stop the queue. ExecuteSynchronously runs
                    // it on the thread that finished the previous item.
                    task = target.ContinueWith((_) => function(), TaskContinuationOptions.ExecuteSynchronously);
                }
                else
                {
                    task = Task.Run(function);
                }

                _lastTask.SetTarget(task);
                return task;
            }
        }

        /// <summary>
        /// Enqueue and run an asyncronous action
        /// </summary>
        /// <param name="asyncAction">Asynchronous action to run</param>
        /// <returns></returns>
        public Task Enqueue(Func<Task> asyncAction)
        {
            lock (_locker)
            {
                Task task;

                if (_lastTask.TryGetTarget(out Task target))
                {
                    // Unwrap makes the stored task finish when the async work finishes, not when
                    // it starts, so the next item waits for the whole of it.
                    task = target.ContinueWith((_) => asyncAction(), TaskContinuationOptions.ExecuteSynchronously).Unwrap();
                }
                else
                {
                    task = Task.Run(asyncAction);
                }

                _lastTask.SetTarget(task);
                return task;
            }
        }

        /// <summary>
        /// Enqueue and run an asyncronous function
        /// </summary>
        /// <param name="asyncFunction">Asynchronous action to run</param>
        /// <returns></returns>
        public Task<T> Enqueue<T>(Func<Task<T>> asyncFunction)
        {
            lock (_locker)
            {
                Task<T> task;

                if (_lastTask.TryGetTarget(out Task target))
                {
                    task = target.ContinueWith((_) => asyncFunction(), TaskContinuationOptions.ExecuteSynchronously).Unwrap();
                }
                else
                {
                    task = Task.Run(asyncFunction);
                }

                _lastTask.SetTarget(task);
                return task;
            }
        }

        /// <summary>
        /// Registration for our serial queue.
        /// </summary>
        public delegate SerialQueue Factory();
    }
}
