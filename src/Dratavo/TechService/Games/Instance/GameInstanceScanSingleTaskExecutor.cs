/*
 * Limits scan work per game instance to at most two tasks queued or running at once, and drops
 * further requests. Each request passes through a shared serial queue whose callback checks and
 * increments the instance's counter. The callback then enqueues the action on that instance's own
 * serial queue from the repository. A continuation decrements the counter when the action ends,
 * and the callback returns without waiting for the action.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.Common.Threading;
using Dratavo.Logging;
using Dratavo.Radium.Games.Instance;

namespace Dratavo.TechService.Games.Instance
{
    internal class GameInstanceScanSingleTaskExecutor : IGameInstanceScanSingleTaskExecutor
    {
        /// <summary>
        /// With counts 0 and 1 a request is admitted; at 2 it is skipped.
        /// </summary>
        private const ushort kMaxAllowedPendingTasks = 2;
        private readonly ILogger _logger;
        private readonly ISerialQueue _serialQueue;
        private readonly IGameInstanceExecutionQueueRepository _gameInstanceTaskSchedulerRepository;
        private Dictionary<Guid, ushort> _pendingTaskCountRegistry = new Dictionary<Guid, ushort>();

        public GameInstanceScanSingleTaskExecutor(ILogger logger, ISerialQueue serialQueue, IGameInstanceExecutionQueueRepository gameInstanceExecutionQueueRepository)
        {
            _logger = logger;
            _serialQueue = serialQueue;
            _gameInstanceTaskSchedulerRepository = gameInstanceExecutionQueueRepository;
        }

        public async Task ExecuteIfNoPendingAsync(Guid gameInstanceID, Func<Task> action)
        {
            try
            {
                // Access to _pendingTaskCountRegistry, which is a plain Dictionary, is guarded by
                // a lock on it.
                await _serialQueue.Enqueue(() =>
                {
                    lock (_pendingTaskCountRegistry)
                    {
                    if (!_pendingTaskCountRegistry.TryGetValue(
                        key: gameInstanceID,
                        value: out var pendingTasks))
                    {
                        pendingTasks = 0;
                        _pendingTaskCountRegistry[gameInstanceID] = pendingTasks;
                    }

                    // A request over the limit returns here, and its action is never run later.
                    if (pendingTasks >= kMaxAllowedPendingTasks)
                    {
                        return Task.CompletedTask;
                    }

                    _pendingTaskCountRegistry[gameInstanceID]++;
                    }

                    var gameInstanceTaskScheduler = _gameInstanceTaskSchedulerRepository.GetOrCreate(gameInstanceID);
                    // ContinueWith runs whether the action succeeded, failed or was cancelled, so
                    // the counter slot is released in every case.
                    gameInstanceTaskScheduler.Enqueue(async () => await action())
                    .ContinueWith((task) =>
                    {
                        lock (_pendingTaskCountRegistry)
                        {
                            _pendingTaskCountRegistry[gameInstanceID]--;
                        }
                    });

                    return Task.CompletedTask;
                });
            }
            catch (ObjectDisposedException ex)
            {
                _logger.Error(ex, "An error occurred during game instance scan.");
            }
        }
    }
}
