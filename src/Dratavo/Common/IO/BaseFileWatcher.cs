/*
 * Watches a directory and hands each file event to a subclass through DoUpdate, retrying while the
 * file is locked. Each event cancels the pending run, wakes its wait and starts a new background
 * run with a fresh token. That run calls DoUpdate under a per-instance lock and, on a locked-file
 * error, waits with a doubling delay for up to ten tries. Every instance is queued in a static
 * queue when built, so DisposeWatchers can stop all of them at once.
 */
using System;
using System.IO;
using System.Threading;
using Dratavo.Common.Extensions;
using Dratavo.Common.Threading;

namespace Dratavo.Common.IO
{
    public abstract class BaseFileWatcher : IDisposable
    {
        #region Fields

        /// <summary>
        /// Set to null by Dispose; events arrive only once EnableRaisingEvents is turned on, since
        /// it starts false.
        /// </summary>
        protected FileSystemWatcher Watcher;
        /// <summary>
        /// When true, the change and retry-count debug lines are skipped; errors and warnings are
        /// still logged.
        /// </summary>
        public bool Silent = false;
        /// <summary>
        /// Belongs to the newest run; replaced on each trigger so older runs see cancellation.
        /// </summary>
        private CancellationTokenSource _cts;
        /// <summary>
        /// Ten tries with 100 ms first wait doubling each time: 100, 200, … 25600 ms, nine waits
        /// totalling 51100 ms at most.
        /// </summary>
        private const int MaxTries = 10;
        private const int BaseTimeout = 100;
        /// <summary>
        /// Shared by all instances; the constructor fills it and DisposeWatchers drains it.
        /// </summary>
        private static readonly System.Collections.Concurrent.ConcurrentQueue<BaseFileWatcher> _watchers = new System.Collections.Concurrent.ConcurrentQueue<BaseFileWatcher>();

        #endregion Fields

        #region Abstract methods

        protected abstract void DoUpdate(string filename, FileSystemEventArgs e);

        #endregion Abstract methods

        #region Synchronization

        /// <summary>
        /// Lets a newer trigger wake a run sleeping between tries, so it checks its token at once
        /// instead of waiting out the delay.
        /// </summary>
        private readonly ManualResetEvent _resetEvent = new ManualResetEvent(false);
        /// <summary>
        /// Guards DoUpdate in Update; each watcher has its own, so separate watchers don't wait on
        /// each other.
        /// </summary>
        private readonly SmartLock _syncRoot = new SmartLock("BaseFileWatcherLock");

        #endregion Synchronization

        #region Constructor

        /// <summary>
        /// Defaults watch every file in the top folder for Changed events; Path must name an
        /// existing directory or FileSystemWatcher throws ArgumentException.
        /// </summary>
        protected BaseFileWatcher(string path, string filter = "*.*", SearchOption searchOption = SearchOption.TopDirectoryOnly, WatcherChangeTypes events = WatcherChangeTypes.Changed)
        {
            Watcher = new FileSystemWatcher
            {
                Path = path,
                Filter = filter,
                NotifyFilter = NotifyFilters.LastWrite,
                IncludeSubdirectories = (searchOption == SearchOption.AllDirectories)
            };

            // Every requested kind feeds the same handler, so DoUpdate tells them apart only by
            // the event args' ChangeType.
            if (events.HasFlag(WatcherChangeTypes.Changed))
            {
                Watcher.Changed += Watcher_Changed;
            }

            if (events.HasFlag(WatcherChangeTypes.Deleted))
            {
                Watcher.Deleted += Watcher_Changed;
            }

            if (events.HasFlag(WatcherChangeTypes.Created))
            {
                Watcher.Created += Watcher_Changed;
            }

            if (events.HasFlag(WatcherChangeTypes.Renamed))
            {
                Watcher.Renamed += Watcher_Changed;
            }

            // The static queue keeps this instance referenced until DisposeWatchers dequeues it.
            _watchers.Enqueue(this);
        }

        #endregion Constructor

        /// <summary>
        /// A second call finds Watcher null and does nothing.
        /// </summary>
        public void Dispose()
        {
            if (Watcher != null)
            {
                Watcher.EnableRaisingEvents = false;
                Watcher.Dispose();
                Watcher = null;
            }
        }

        /// <summary>
        /// Dequeues until empty, disposing each; instances disposed earlier just return at once.
        /// </summary>
        public static void DisposeWatchers()
        {
            BaseFileWatcher watcher;
            while (_watchers.Count > 0)
            {
                if (_watchers.TryDequeue(out watcher))
                {
                    watcher.Dispose();
                }
            }
        }

        /// <summary>
        /// Logs and swallows errors from starting a run, so none leave the watcher's event
        /// callback.
        /// </summary>
        private void Watcher_Changed(object sender, FileSystemEventArgs e)
        {
            try
            {
                TriggerUpdate(e.FullPath, e);
            }
            catch (Exception ex)
            {
                Logging.Logger.Error(ex);
            }
        }

        /// <summary>
        /// Subclasses may call this without an event, in which case DoUpdate receives null args.
        /// The old token is cancelled and the event set before the reset, so a sleeping run wakes
        /// and quits.
        /// </summary>
        protected void TriggerUpdate(string filename, FileSystemEventArgs e = null)
        {
            if (_cts != null)
            {
                _cts.Cancel();
                _resetEvent.Set();
            }
            _cts = new CancellationTokenSource();
            _resetEvent.Reset();

            var token = _cts.Token;
            // The run captures this token, so a later trigger replacing _cts doesn't change what
            // this run checks.
            TaskEx.TryRun(() => Update(filename, token, e), token);
        }

        private void Update(string filename, CancellationToken token, FileSystemEventArgs e)
        {
            if (!Silent)
            {
                Logging.Logger.Debug("Detected file change: " + filename);
            }

            int waitTime = BaseTimeout;
            int tryTimes = 1;

            while (true)
            {
                try
                {
                    using (_syncRoot.Enter())
                    {
                        // Success ends the loop; a locked-file error falls through to retry, and
                        // any other error is logged and ends the run.
                        DoUpdate(filename, e);
                    }

                    if (!Silent)
                    {
                        Logging.Logger.Debug($"File updated after {tryTimes} tries");
                    }

                    break;
                }
                catch (Exception ex)
                {
                    // ignore file lock and try again, cancel otherwise
                    if (!ex.IsFileLocked())
                    {
                        Logging.Logger.Error(ex, "File update failed");
                        return;
                    }
                }

                // Post-increment: the first failure checks 1, so the tenth failed try returns here
                // without waiting.
                if (tryTimes++ >= MaxTries)
                {
                    Logging.Logger.Warn($"File update failed after {MaxTries} tries");
                    return;
                }

                // Cancellation is checked only after this wait, so a superseded run stops between
                // tries, never mid-DoUpdate.
                _resetEvent.WaitOne(waitTime);

                // we're done, stop trying to update
                if (token.IsCancellationRequested)
                {
                    return;
                }

                // sleep until the file lock goes away, or more time passes to see if it goes away
                waitTime = waitTime * 2;
            }
        }
    }
}
