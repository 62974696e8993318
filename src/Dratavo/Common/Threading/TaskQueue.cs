/*
 * Runs queued asynchronous delegates one at a time on a single long-running loop, in enqueue
 * order. The semaphore counts wake-ups: each enqueue adds an item to the concurrent queue and
 * releases once, and the loop waits, dequeues and awaits that delegate before taking the next.
 * Each item carries a fresh id and its own cancellation source, which CancelTask and StopQueue
 * trigger for items still waiting; a separate source stops the loop.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Logging;

namespace Dratavo.Common.Threading
{
public class TaskQueue : ITaskQueue, IDisposable
{
    private readonly ConcurrentQueue<TaskInfo> taskQueue;
    private readonly SemaphoreSlim semaphore;
    private readonly CancellationTokenSource queueCancellationTokenSource;
    private readonly Task processingTask;
    private readonly ILogger _logger;
    private bool disposed = false;

    public TaskQueue(ILogger logger)
    {
        taskQueue = new ConcurrentQueue<TaskInfo>();
        semaphore = new SemaphoreSlim(0);
        queueCancellationTokenSource = new CancellationTokenSource();

		// StartNew on an async lambda yields a Task<Task>; Unwrap makes processingTask complete
		// only when ProcessQueue itself finishes, which Dispose waits for.
		processingTask = Task.Factory.StartNew(
			() => ProcessQueue(),
			queueCancellationTokenSource.Token,
			TaskCreationOptions.LongRunning,
			TaskScheduler.Default).Unwrap();

        _logger = logger;
    }

    public Guid Enqueue(Func<Task> task)
    {
        if (task == null) throw new ArgumentNullException(nameof(task));

        var taskInfo = new TaskInfo(task);
        taskQueue.Enqueue(taskInfo);
        semaphore.Release();
        return taskInfo.Id;
    }

    public async Task RunAsync(Func<Task> task, CancellationToken cancellationToken = default)
    {
        if (task == null) throw new ArgumentNullException(nameof(task));

        // Continuations run asynchronously so the caller's code after the await does not run
        // inline on the processing loop and delay the next item.
        var taskCompletionSource = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        // The wrapper catches everything and reports it through the completion source, so failures
        // reach the RunAsync caller rather than the loop's error log.
        var taskInfo = new TaskInfo(async () =>
        {
            try
            {
                await task();
                taskCompletionSource.TrySetResult(true);
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                taskCompletionSource.TrySetCanceled(cancellationToken);
            }
            catch (Exception ex)
            {
                taskCompletionSource.TrySetException(ex);
            }
        });

        taskQueue.Enqueue(taskInfo);
        semaphore.Release();

        // Cancelling the caller's token only ends this wait; the wrapped delegate stays queued and
        // still runs when reached. The item's own source, cancelled by CancelTask or StopQueue,
        // also ends the wait.
        using (cancellationToken.Register(() => taskCompletionSource.TrySetCanceled()))
        using (taskInfo.CancellationTokenSource.Token.Register(() => taskCompletionSource.TrySetCanceled()))
        {
            await taskCompletionSource.Task;
        }
    }

    public void StopQueue()
    {
        queueCancellationTokenSource.Cancel();
        // Items drained below never run; their RunAsync callers see cancellation.
        semaphore.Release();

        // To clear the queue, dequeue all pending tasks.
        while (taskQueue.TryDequeue(out var pending)) { pending.CancellationTokenSource.Cancel(); }
    }

    /// <summary>
    /// Rebuilds the queue without the matching id, keeping the order of the rest; returns false
    /// when the item is already running, finished or unknown.
    /// </summary>
    public bool CancelTask(Guid taskId)
    {
        var canceled = false;
        var remainingTasks = new ConcurrentQueue<TaskInfo>();

        while (taskQueue.TryDequeue(out var taskInfo))
        {
            if (taskInfo.Id == taskId)
            {
                taskInfo.CancellationTokenSource.Cancel();
                canceled = true;
            }
            else
            {
                remainingTasks.Enqueue(taskInfo);
            }
        }

        // Re-enqueue the remaining tasks
        foreach (var task in remainingTasks)
        {
            taskQueue.Enqueue(task);
            semaphore.Release();
        }

        return canceled;
    }

    private async Task ProcessQueue()
    {
        try
        {
            while (!queueCancellationTokenSource.Token.IsCancellationRequested)
            {
                await semaphore.WaitAsync(queueCancellationTokenSource.Token);

                // Dequeue can find nothing when releases outnumber items, as after CancelTask
                // releases again for kept items; the loop then waits again.
                if (taskQueue.TryDequeue(out var taskInfo))
                {
                    try
                    {
                        await taskInfo.Task();
                    }
                    catch (OperationCanceledException)
                    {
                        _logger.Debug($"Task {taskInfo.Id} was cancelled.");
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, $"An error occurred while executing task {taskInfo.Id}");
                    }
                }
            }
        }
        catch (OperationCanceledException)
        {
            // Reached when the loop's token is cancelled during WaitAsync, so the processing task
            // still completes normally.
            _logger.Debug($"Task Queue processing was cancelled");
        }
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!disposed)
        {
            if (disposing)
            {
                queueCancellationTokenSource.Cancel();
                semaphore.Release();
                // Blocks until the loop exits, which includes finishing any item already running.
                processingTask.Wait();
                queueCancellationTokenSource.Dispose();
                semaphore.Dispose();
            }
            disposed = true;
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    ~TaskQueue()
    {
        Dispose(false);
    }

    private class TaskInfo
    {
        public Guid Id { get; }
        public Func<Task> Task { get; }
        public CancellationTokenSource CancellationTokenSource { get; }

        public TaskInfo(Func<Task> task)
        {
            Id = Guid.NewGuid();
            Task = task;
            CancellationTokenSource = new CancellationTokenSource();
        }
    }
}
}
