/*
 * Drives recurring background work through repeated calls to DoTasksAsync. Each call first runs
 * the network manager's periodic work and then the time-gated built-in jobs: addon sync, saving
 * game instances, game cache refresh and reused-disk-size analytics. It then runs every registered
 * PeriodicTask in ascending Order. Each step runs inside a wrapper that logs exceptions, so one
 * failing job does not stop the ones after it. The last-run timestamps start at construction time,
 * so each built-in job first runs only after its interval has passed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.Domain.Games;
using Dratavo.Radium.Games.Instance;
using Dratavo.Domain.Analytics;
using Dratavo.Server.Communication.Networking;
using Dratavo.Radium.Extensions;
using Dratavo.Logging;

namespace Dratavo.Radium
{
    public class BasePeriodicTaskImplementation
    {
        private readonly ILogger _logger;
        private readonly IGameRepository _gameRepository;
        private readonly IGameInstanceRepository _gameInstanceRepository;
        private readonly IReusedDiskSizeService _reusedDiskSizeService;
        private readonly NetworkManager _networkManager;

        private List<PeriodicTask> RegisteredTasks { get; set; }
        private int SaveGameInstancesIntervalSeconds => 21_600; // 6 hours;
        private static readonly TimeSpan GameCacheUpdateInterval = TimeSpan.FromHours(6);
        private static readonly TimeSpan ReusedDiskSizeEventsInterval = TimeSpan.FromHours(24);

        private DateTime _lastSaveGameInstances = DateTime.UtcNow;
        private DateTime _lastAddonSync = DateTime.UtcNow;
        private DateTime _lastGameCacheUpdate = DateTime.UtcNow;
        private DateTime _lastReusedDiskSizeEventsSent = DateTime.UtcNow;

        public BasePeriodicTaskImplementation(
            ILogger logger,
            IGameRepository gameRepository,
            IGameInstanceRepository gameInstanceRepository,
            IReusedDiskSizeService reusedDiskSizeService,
            NetworkManager networkManager)
        {
            RegisteredTasks = new List<PeriodicTask>();

            _logger = logger;
            _gameRepository = gameRepository;
            _gameInstanceRepository = gameInstanceRepository;
            _reusedDiskSizeService = reusedDiskSizeService;
            _networkManager = networkManager;
        }

        /// <summary>
        /// Runs the action only when shouldRunTask is true, and logs any exception with the given
        /// message instead of rethrowing it.
        /// </summary>
        private void DoTask(Action task, bool shouldRunTask = true, string messageIfError = null)
        {
            try
            {
                if (shouldRunTask)
                {
                    task.Invoke();
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, messageIfError);
            }
        }

        private async Task DoTaskAsync(Func<Task> task, bool shouldRunTask = true, string messageIfError = null)
        {
            try
            {
                if (shouldRunTask)
                {
                    await task();
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, messageIfError);
            }
        }

        /// <summary>
        /// When the task is due, its async action runs if one is set; otherwise its sync action
        /// runs, gated by ShouldRunTask, where a null predicate means run. The timer restarts after
        /// either one, even when the action failed, because the inner wrappers swallow the error.
        /// </summary>
        private async Task DoTaskAsync(PeriodicTask task)
        {
            try
            {
                if (task.IsDue())
                {
                    if (task.RunActionAsync != null)
                    {
                        await DoTaskAsync(task.RunActionAsync, true, null);
                    }
                    else
                    {
                        DoTask(task.RunAction, task.ShouldRunTask == null || task.ShouldRunTask.Invoke(), null);
                    }
                    task.RestartTimer();
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        public PeriodicTask RegisterTask(PeriodicTask task)
        {
            // Duplicates, judged by Equals, are ignored. The same instance is returned so callers
            // can keep a reference to it.
            if (!RegisteredTasks.Contains(task))
            {
                RegisteredTasks.Add(task);
            }

            return task;
        }

        public async Task DoTasksAsync()
        {
            DoTask(_networkManager.PeriodicTasks);
            // Sync is attempted only when at least 5 seconds have passed since the last attempt.
            await DoTaskAsync(DoAddonSyncAsync, (DateTime.UtcNow.Subtract(_lastAddonSync).TotalSeconds >= 5));
            DoTask(DoSaveGameInstances, (DateTime.UtcNow.Subtract(_lastSaveGameInstances).TotalSeconds >= SaveGameInstancesIntervalSeconds));
            // These two run on every call and check their own intervals inside.
            await DoTaskAsync(DoCheckForGameCacheUpdateAsync);
            await DoTaskAsync(SendReusedAnalyticEventsAsync);

            // OrderBy is stable, so tasks with equal Order run in registration order.
            foreach (var task in RegisteredTasks.OrderBy(i => i.Order))
            {
                await DoTaskAsync(task);
            }
        }

        protected virtual async Task DoCheckForGameCacheUpdateAsync()
        {
            try
            {
                if (_lastGameCacheUpdate.HasTimeIntervalElapsedUtc(GameCacheUpdateInterval))
                {
                    // The timestamp moves before the await, so a failed refresh is not retried
                    // until another 6 hours have passed.
                    _lastGameCacheUpdate = DateTime.UtcNow;
                    await _gameRepository.UpdateCacheAsync(false);
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        protected virtual async Task SendReusedAnalyticEventsAsync()
        {
            if (!_lastReusedDiskSizeEventsSent.HasTimeIntervalElapsedUtc(ReusedDiskSizeEventsInterval))
            {
                return;
            }

            _lastReusedDiskSizeEventsSent = DateTime.UtcNow;
            // Exceptions are not caught here; the DoTaskAsync wrapper in DoTasksAsync logs them.
            await _reusedDiskSizeService.SendAnalyticsAsync();
        }

        protected virtual Task DoAddonSyncAsync()
        {
            try
            {
                return _gameInstanceRepository.SaveSyncTransactionsAsync();
            }
            finally
            {
                // This method is not async, so the finally runs as soon as the sync task is
                // returned, before that task completes. It also runs if the call throws
                // synchronously.
                _lastAddonSync = DateTime.UtcNow;
            }
        }

        protected virtual void DoSaveGameInstances()
        {
            // The timestamp is set before saving, so a failing save still waits a full interval
            // before the next attempt.
            _lastSaveGameInstances = DateTime.UtcNow;
            _gameInstanceRepository.SaveToDisk();
        }
    }
}
