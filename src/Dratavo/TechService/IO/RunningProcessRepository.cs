/*
 * Keeps running processes keyed by process id in a concurrent dictionary. Add rejects a null
 * process and a duplicate id by throwing. Delete removes an entry and detaches its event handlers.
 * Dispose detaches every remaining process and empties the dictionary without stopping the
 * processes themselves.
 */
using System;
using System.Collections.Concurrent;
using Dratavo.Domain.IO;
using Dratavo.Logging;

namespace Dratavo.TechService.IO
{
    public class RunningProcessRepository : IProcessRepository, IDisposable
    {
        private readonly ConcurrentDictionary<int, IRunningProcess> _runningProcessDictionary;
        private readonly ILogger _logger;

        public RunningProcessRepository(ILogger logger)
        {
            _runningProcessDictionary = new ConcurrentDictionary<int, IRunningProcess>();
            _logger = logger;
        }

        public bool TryGet(int id, out IRunningProcess runningProcess)
        {
            return _runningProcessDictionary.TryGetValue(id, out runningProcess);
        }

        public void Add(IRunningProcess runningProcess)
        {
            if (runningProcess == null)
            {
                throw new ArgumentNullException(nameof(runningProcess));
            }

            // A duplicate id makes TryAdd return false; the existing entry is kept and the call
            // throws.
            if (!TryAdd(runningProcess))
            {
                _logger.Error($"Failed to add running process for id {runningProcess.Id}");
                throw new InvalidOperationException("Failed to add running process to repository");
            }
        }

        private bool TryAdd(IRunningProcess runningProcess)
        {
            return _runningProcessDictionary.TryAdd(runningProcess.Id, runningProcess);
        }

        public bool Delete(int id)
        {
            // An unknown id returns false with no other effect.
            if (!_runningProcessDictionary.TryRemove(id, out var runningProcess))
            {
                return false;
            }

            // Has no effect if the process already unregistered itself on exit.
            runningProcess.UnregisterEvents();
            return true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Work happens only on the disposing path, when the caller disposes explicitly.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (IRunningProcess process in _runningProcessDictionary.Values)
                {
                    process.UnregisterEvents();
                }
                _runningProcessDictionary.Clear();
            }
        }
    }
}
