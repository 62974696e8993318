/*
 * Schedules install tasks. Enqueue throws if Start has not been called and ignores a duplicate of
 * a running or active queued task. Otherwise it registers the task's operation context, hooks its
 * Completed and Canceled events, queues it, marks its token pending and calls ProcessQueue. Under
 * _syncRoot, ProcessQueue moves tasks into _currentTasks while _runningCount is below ThreadLimit
 * and starts each one; when a run ends, its finally frees the slot and calls ProcessQueue again.
 * DequeueAsync withdraws a still-queued task by deactivating its token, so ProcessQueue later
 * drops it unrun. Shutdown stops intake and cancels both queued and running tasks.
 */
using L = Dratavo.FenlaLia.Localization.Dratavo_Radium_Localization_L;
using Dratavo.Domain.Operation;
using Dratavo.Domain.Projects.Operation;
using Dratavo.Logging;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Common.Extensions;

namespace Dratavo.Radium.InstallManagement
{
	/// <summary>
	/// Runs queued install tasks, at most ThreadLimit at a time, and tracks every instance in a
	/// static set so idle checks and shutdown cover all managers.
	/// </summary>
	public class InstallTaskManager
	{
		private static readonly LogCategory Logger = new LogCategory("InstallTaskManager");
		/// <summary>
		/// Shared by every instance: IsIdle, RunningTasks, AllQueueCount, ShutdownAll and even the
		/// instance property AllTasks read across all managers, not only this one.
		/// </summary>
		private static readonly ConcurrentBag<InstallTaskManager> _installTaskManagers = new ConcurrentBag<InstallTaskManager>();

		private readonly IOperationRepository _operationRepository;

		private readonly ConcurrentQueue<IInstallTask> _queue = new ConcurrentQueue<IInstallTask>();
		/// <summary>
		/// Holds only running tasks, keyed by task ID. ProcessQueue adds an entry just before a run
		/// starts and the run's finally removes it. DequeueAsync checks it so that it never
		/// deactivates a task that is already running.
		/// </summary>
		private readonly ConcurrentDictionary<Guid, IInstallTask> _currentTasks = new ConcurrentDictionary<Guid, IInstallTask>();

		/// <summary>
		/// Serializes ProcessQueue and DequeueAsync. Monitor locks are reentrant, so a nested
		/// ProcessQueue call on a thread that already holds the lock enters without waiting.
		/// </summary>
		private readonly object _syncRoot = new object();
		private readonly TimeSpan _lockTimeout = TimeSpan.FromSeconds(1);

		private volatile bool _isStarted;
		private volatile bool _isShuttingDown;
		/// <summary>
		/// Changed only through Interlocked. IsBusy and RunningCount read it without a lock, so
		/// they give a momentary value.
		/// </summary>
		private int _runningCount;

		private InstallTaskManagerConfig _config;

		public InstallTaskManager(InstallTaskManagerConfig config, IOperationRepository operationRepository)
		{
			if (config == null)
			{
				throw new ArgumentNullException("config");
			}

			this._config = config;
			this._operationRepository = operationRepository;

			// Instances are never removed from the static set, so they stay reachable for the life
			// of the process.
			InstallTaskManager._installTaskManagers.Add(this);
		}

		public event EventHandler QueueItemFinished;

		public event EventHandler QueueItemStarted;

		public static bool IsIdle
		{
			get
			{
				// Looks only at running counts, so a manager with tasks queued but none running
				// counts as idle.
				return !_installTaskManagers.ToArray().Any(p => p.IsBusy);
			}
		}

		public static string[] RunningTasks
		{
			get
			{
				// Each entry is the task ID followed by the task's type name.
				return _installTaskManagers.SelectMany(m => m._currentTasks.Values.Select(t => $"{t.ID} {t.GetType().Name}")).ToArray();
			}
		}

		public IInstallTask[] AllTasks
		{
			get
			{
				// Running tasks come first, then queued ones, manager by manager.
				return _installTaskManagers.SelectMany(m => m._currentTasks.Values.Concat(m._queue)).ToArray();
			}
		}

		public static int AllQueueCount
		{
			get
			{
				return _installTaskManagers.ToArray().Sum(p => p.QueueCount + p.RunningCount);
			}
		}

		public bool IsRunning
		{
			get
			{
				return _isStarted;
			}
		}

		/// <summary>
		/// Only sets the flag. Tasks are processed on the next Enqueue, not here.
		/// </summary>
		public void Start()
		{
			if (_isStarted)
			{
				return;
			}

			_isStarted = true;
		}

		public static void ShutdownAll()
		{
			try
			{
				foreach (var manager in _installTaskManagers.ToArray())
				{
					manager.Shutdown();
				}
			}
			catch (Exception ex)
			{
				Logger.Warn(ex, "Failed to shutdown install task manager!", null);
			}
		}

		/// <summary>
		/// The started flag is cleared first so that Enqueue throws and ProcessQueue stops starting
		/// tasks. Because the Canceled handler added in Enqueue returns when IsRunning is false,
		/// cancelling the drained tasks here does not call DequeueAsync.
		/// </summary>
		public void Shutdown()
		{
			Logger.Info("Install Manager Shutting Down", null);

			_isStarted = false;
			_isShuttingDown = true;

			while (_queue.TryDequeue(out var task))
			{
				try
				{
					task.Cancel();
				}
				catch (Exception ex)
				{
					Logger.Warn(ex, "Failed to cancel task during shutdown!", null);
				}
			}

			var tasks = _currentTasks.Values.ToArray();

			foreach (var task in tasks)
			{
				if (task != null)
				{
					try
					{
						task.Cancel();
					}
					catch (Exception ex)
					{
						Logger.Warn(ex, "Failed to cancel task during shutdown!", null);
					}
				}
			}

			// The count is reset here, while cancelled tasks still finish and decrement it
			// afterwards.
			this._runningCount = 0;
		}

		public InstallTaskManagerConfig Config
		{
			get { return this._config; }
			private set
			{
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}

				this._config = value;
			}
		}

		public int ThreadLimit
		{
			get { return this._config.ThreadLimit; }
		}

		public int QueueLimit
		{
			get { return this._config.QueueLimit; }
		}

		public void Enqueue(IInstallTask installTask)
		{
			if (!_isStarted)
			{
				throw new InstallTaskManagerUnavailableException("Queue is not started");
			}

			// A duplicate request returns quietly rather than queueing a second copy.
			if (IsTaskAlreadyQueued(installTask))
			{
				return;
			}

			// Registers the operation context under its operation ID; the Completed handler below
			// deletes it, so the entry lives exactly as long as the task is outstanding.
			_operationRepository.Add(installTask.OperationContext.OperationId, installTask.OperationContext);

			installTask.Completed += (args) =>
			{
				_operationRepository.Delete(installTask.OperationContext.OperationId);
			};

			// A cancel while still queued marks the task dequeued and reports a user cancellation;
			// running tasks are skipped by DequeueAsync.
			installTask.Canceled += async (sender, args) =>
			{
				if (!IsRunning)
				{
					return;
				}

				await DequeueAsync(installTask);
			};

			_queue.Enqueue(installTask);

			// The token is marked pending and active only after the task is queued. ProcessQueue
			// runs a queued task only while its token is active or null.
			installTask.Token.Update(t =>
			{
				t.IsPending = true;
				t.SetStatus(InstallTaskStatus.Pending, L.Status_Pending, L.Status_Pending, null);
				t.IsActive = true;
			});

			ProcessQueue();
		}

		private bool IsTaskAlreadyQueued(IInstallTask installTask)
		{
			// Running tasks always count as duplicates. A queued task counts only while its token
			// is null or active, so a task withdrawn by DequeueAsync does not block queueing it
			// again.
			return _currentTasks.Values.ToArray().Concat(_queue.ToArray().Where(task => task.Token == null || task.Token.IsActive)).Any(task => task.IsSameAs(installTask));
		}

		public async Task DequeueAsync(IInstallTask installTask)
		{
			// If the lock cannot be taken within one second the request is logged and dropped
			// rather than blocking.
			if (!Monitor.TryEnter(_syncRoot, _lockTimeout))
			{
				Logger.Error("Failed to get a lock while deleting item from queue.", null);
				return;
			}

			var cancelled = false;

			try
			{
				// This throws inside the try, so the finally still releases the lock before the
				// exception reaches the caller.
				if (!_isStarted)
				{
					throw new InstallTaskManagerUnavailableException("Queue is not started");
				}

				if (installTask == null)
				{
					return;
				}

				if (_currentTasks.ContainsKey(installTask.ID))
				{
					return;
				}

				installTask.Token.Update(t =>
				{
					t.SetStatus(InstallTaskStatus.Dequeue, L.Status_Dequeue, L.Status_Dequeue, null);
					t.IsActive = false;
				});

				Logger.Info($"InstallTask cancelled by user {installTask.ID} {installTask.GetType().Name}");

				cancelled = true;
			}
			finally
			{
				Monitor.Exit(_syncRoot);
			}

			// The completion signal is awaited outside the lock: a Monitor must be exited on the
			// thread that entered it, and an await may resume on a different thread.
			if (cancelled)
			{
				await installTask.SignalCompletedAsync(new InstallTaskCompletedEventArgs(installTask, OperationCompletionReason.Cancelled));
			}
		}

		public bool IsBusy
		{
			get
			{
				return _runningCount > 0;
			}
		}

		private void ProcessQueue()
		{
			// A timeout here leaves queued tasks waiting until a later enqueue or task completion
			// triggers processing again.
			if (!Monitor.TryEnter(_syncRoot, _lockTimeout))
			{
				Logger.Error("Failed to get a lock while processing the queue.", null);
				return;
			}

			try
			{
				if (!_isStarted)
				{
					return;
				}

				// For example, with ThreadLimit 1, no running tasks and two queued, the first is
				// started, _runningCount becomes 1 and the loop stops; the second waits until the
				// first run's finally calls ProcessQueue.
				while (!_queue.IsEmpty && _runningCount < ThreadLimit)
				{
					if (!_queue.TryDequeue(out var task))
					{
						return;
					}

					if (task == null)
					{
						return;
					}

					// Tasks whose token is no longer active, such as ones dequeued by
					// cancellation, are dropped without running.
					if (task.Token == null || task.Token.IsActive)
					{
						// The count is raised before the run starts so that the loop condition
						// sees the slot as taken straight away.
						Interlocked.Increment(ref _runningCount);

						_currentTasks.TryAdd(task.ID, task);

						try
						{
							QueueItemStarted?.Invoke(this, null);
						}
						catch (Exception ex)
						{
							Logger.Error(ex, "Failed to notify of queue item starting", null);
						}

						TaskEx.TryRun(async () =>
						{
							try
							{
								var result = default(object);

								try
								{
									// Pending is cleared only once the run actually begins.
									task.Token.Update(t => t.IsPending = false);
									result = await task.RunAsync();
									await task.SignalCompletedAsync(new InstallTaskCompletedEventArgs(task, OperationCompletionReason.Successful, result));
								}
								catch (OperationCanceledException ex)
								{
									// A cancellation during shutdown counts as a system
									// cancellation, otherwise as a user cancellation.
									var reason = _isShuttingDown ? OperationCompletionReason.AppShutdown : OperationCompletionReason.Cancelled;
									Logger.Info($"InstallTask cancelled ({reason}) {task.ID} {task.GetType().Name}");
									await task.SignalCompletedAsync(new InstallTaskCompletedEventArgs(task, reason, ex));
								}
								catch (InstallTaskFailedException ex)
								{
									Logger.Error(ex, $"InstallTask failure {task.ID} {task.GetType().Name}");
									// The failure keeps the exception's Result, so listeners still
									// receive any partial result.
									await task.SignalCompletedAsync(new InstallTaskCompletedEventArgs(task, OperationCompletionReason.Error, ex, ex.Result));
								}
								catch (Exception ex)
								{
									Logger.Error(ex, $"InstallTask unhandled exception {task.ID} {task.GetType().Name}");
									await task.SignalCompletedAsync(new InstallTaskCompletedEventArgs(task, OperationCompletionReason.Error, ex));
								}
							}
							finally
							{
								// The token is deactivated and the slot released before
								// ProcessQueue is called, so the next task can take that slot.
								task.Token.Update(t => t.IsActive = false);
								Interlocked.Decrement(ref _runningCount);
								_currentTasks.TryRemove(task.ID, out var removed);
								// A finished task frees a slot, so the queue is processed again to
								// start the next waiting task.
								ProcessQueue();
								QueueItemFinished?.Invoke(this, null);
							}
						});
					}
				}
			}
			finally
			{
				Monitor.Exit(_syncRoot);
			}
		}

		public int QueueCount
		{
			get { return this._queue.Count; }
		}

		public int RunningCount
		{
			get { return this._runningCount; }
		}

		public int QueueAndRunningCount
		{
			get { return QueueCount + _runningCount; }
		}
	}

	/// <summary>
	/// Thrown by Enqueue and DequeueAsync when called before Start or after Shutdown.
	/// </summary>
	internal class InstallTaskManagerUnavailableException : Exception
	{
		public InstallTaskManagerUnavailableException(string msg) : base(msg)
		{
		}
	}

	/// <summary>
	/// Both limits must be at least 1; the setters throw otherwise.
	/// </summary>
	public class InstallTaskManagerConfig
	{
		private int _queueLimit;
		private int _threadLimit;

		public int QueueLimit
		{
			get { return this._queueLimit; }
			set
			{
				if (value < 1)
				{
					throw new ArgumentException("QueueLimit must be greater than 0", "QueueLimit");
				}

				this._queueLimit = value;
			}
		}

		public int ThreadLimit
		{
			get { return this._threadLimit; }
			set
			{
				if (value < 1)
				{
					throw new ArgumentException("ThreadLimit must be greater than 0", "ThreadLimit");
				}

				this._threadLimit = value;
			}
		}

		/// <summary>
		/// The constructor assigns through the properties, so its arguments get the same check.
		/// With the defaults, one task runs at a time.
		/// </summary>
		public InstallTaskManagerConfig(int queueLimit = 2, int threadLimit = 1)
		{
			this.QueueLimit = queueLimit;
			this.ThreadLimit = threadLimit;
		}
	}
}
