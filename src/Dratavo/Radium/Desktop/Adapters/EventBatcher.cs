using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Dratavo.Common.Extensions;
using Dratavo.Logging;

namespace Dratavo.Radium.Desktop.Adapters
{
	/// <summary>
	/// Queues items and hands them to a callback on a repeating interval, in batches no larger than
	/// the given maximum, until cancelled or disposed.
	/// </summary>
	public sealed class EventBatcher<T> : IDisposable
	{
		private readonly TimeSpan _queueBatchingInterval;
		private readonly ConcurrentQueue<T> _queue = new ConcurrentQueue<T>();
		private readonly int _maxBatchSize;

		private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

		private Action<T[]> _processBatch;

		/// <summary>
		/// The repeating work starts here, so batches may be sent before the constructor's caller
		/// finishes setup; maxBatchSize defaults to no practical limit.
		/// </summary>
		public EventBatcher(TimeSpan queueBatchingInterval, Action<T[]> processBatch, int maxBatchSize = Int32.MaxValue)
		{
			_queueBatchingInterval = queueBatchingInterval;
			_processBatch = processBatch;
			_maxBatchSize = maxBatchSize;

			TaskEx.Repeat(queueBatchingInterval, _cancellationTokenSource.Token, (n) =>
			{
				ProcessQueue();
			}, null);
		}

		/// <summary>
		/// Cancels the batching operation.
		/// </summary>
		public void Cancel()
		{
			_cancellationTokenSource.Cancel();
		}

		/// <summary>
		/// Add a new item of data to process in batches.
		/// </summary>
		/// <param name="data">The new data item to batch when processing.</param>
		public void Enqueue(T data)
		{
			_queue.Enqueue(data);
		}

		/// <summary>
		/// Dequeues the queued items and processes them in batches.
		/// </summary>
		private void ProcessQueue()
		{
			// Errors are logged and swallowed so one failed run does not stop later intervals.
			try
			{
				_queue.DequeueAndProcessBatches(_maxBatchSize, Send);
			}
			catch (Exception ex)
			{
				Logger.Error(ex);
			}
		}

		/// <summary>
		/// Sends the batch to the batch processing event.
		/// </summary>
		/// <param name="batch">The batch to send to events.</param>
		public void Send(T[] batch)
		{
			// After Dispose clears the callback, later batches are silently dropped; empty batches
			// are skipped too.
			if (_processBatch == null || batch == null || !batch.Any())
			{
				return;
			}

			try
			{
				_processBatch(batch);
			}
			catch (Exception ex)
			{
				Logger.Error(ex);
			}
		}

		/// <summary>
		/// Stops the timer and drops the callback; items still queued are not sent.
		/// </summary>
		public void Dispose()
		{
			this.Cancel();

			_processBatch = null;
		}
	}
}
