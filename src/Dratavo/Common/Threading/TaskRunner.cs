/*
 * Starts work on the TaskScheduler given at construction, so that scheduler sets concurrency, as
 * with the exclusive or concurrent halves of a ConcurrentExclusiveSchedulerPair. The Func<Task>
 * overloads unwrap, so awaiting covers the whole asynchronous delegate rather than only its start.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Common.Threading
{
	public class TaskRunner : ITaskRunner
	{
		private readonly TaskScheduler _taskScheduler;
		public TaskRunner(TaskScheduler taskScheduler)
		{
			_taskScheduler = taskScheduler;
		}

		public async Task Run(Action action)
		{
			await Task.Factory.StartNew(action, CancellationToken.None, TaskCreationOptions.None, _taskScheduler);
		}

		public async Task Run(Func<Task> action)
		{
			await Task.Factory.StartNew(action, CancellationToken.None, TaskCreationOptions.None, _taskScheduler).Unwrap();
		}

		public async Task Run(Func<Task> action, CancellationToken cancellationToken)
		{
			await Task.Factory.StartNew(action, cancellationToken, TaskCreationOptions.None, _taskScheduler).Unwrap();
		}

		public async Task<TResult> Run<TResult>(Func<TResult> func)
		{
			return await Task.Factory.StartNew(func, CancellationToken.None, TaskCreationOptions.None, _taskScheduler);
		}
	}
}
