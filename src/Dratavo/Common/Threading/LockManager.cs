/*
 * Tracks named locks per thread. Lock subclasses supply the real acquire and release through
 * EnterImpl and ExitImpl, while the base class records the caller that acquired the lock and keeps
 * a thread-static list of held locks. Enter and TryEnter return the lock itself as an IDisposable
 * when it is acquired, or null after logging a failure. Disposing that result removes the lock
 * from the calling thread's list and releases it, and GetHeldLocks copies that list.
 */
namespace Dratavo.Common.Threading
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;

    using Dratavo.Logging;

    public static class LockManager
    {
        /// <summary>
        /// Each thread sees its own list, created on its first acquisition. A lock must be disposed
        /// on the thread that entered it, or it stays in the entering thread's list.
        /// </summary>
        [ThreadStatic]
        private static List<Lock> _heldLocks;

        /// <summary>
        /// The locks the calling thread holds, innermost last; null when it holds none.
        /// </summary>
        public static Lock[] GetHeldLocks()
        {
            return _heldLocks != null && _heldLocks.Count > 0 ? _heldLocks.ToArray() : null;
        }

        public abstract class Lock : IDisposable
        {
            private readonly string _name;
            private readonly int _defaultTimeout;

            private volatile string _currentCallerFilePath;
            private volatile int _currentCallerLineNumber;

            protected Lock(string name, int defaultTimeout)
            {
                _name = name;
                // Any negative default timeout becomes -1, the only negative value TryEnter
                // accepts.
                _defaultTimeout = defaultTimeout >= 0 ? defaultTimeout : -1;
            }

            public IDisposable Enter(
                [CallerFilePath] string callerFilePath = null,
                [CallerLineNumber] int callerLineNumber = 0)
            {
                return this.EnterImpl(_defaultTimeout, callerFilePath, callerLineNumber);
            }

            public IDisposable TryEnter(
                int millisecondsTimeout,
                [CallerFilePath] string callerFilePath = null,
                [CallerLineNumber] int callerLineNumber = 0)
            {
                if (millisecondsTimeout < -1)
                {
                    throw new ArgumentOutOfRangeException(nameof(millisecondsTimeout));
                }

                return this.EnterImpl(millisecondsTimeout, callerFilePath, callerLineNumber);
            }

            private IDisposable EnterImpl(
                int millisecondsTimeout,
                string callerFilePath,
                int callerLineNumber)
            {
                try
                {
                    if (this.EnterImpl(millisecondsTimeout))
                    {
                        // The caller location is recorded only after acquisition, so ToString
                        // names the current holder.
                        _currentCallerFilePath = callerFilePath;
                        _currentCallerLineNumber = callerLineNumber;
                        (_heldLocks ?? (_heldLocks = new List<Lock>())).Add(this);

                        return this;
                    }
                }
                catch
                {
                    // Exceptions from the subclass propagate unchanged, with no failure report and
                    // no list entry.
                    throw;
                }

                // Reached only when the subclass EnterImpl returns false, such as on a timeout.
                // The caller gets null, which a using statement accepts without disposing
                // anything.
                ReportLockFailure(
                    millisecondsTimeout,
                    callerFilePath,
                    callerLineNumber,
                    this);

                return null;
            }

            void IDisposable.Dispose()
            {
                // Remove drops only the first matching entry, so a lock entered twice on one
                // thread stays listed until both acquisitions are disposed.
                _heldLocks?.Remove(this);
                this.ExitImpl();
            }

            /// <summary>
            /// Called when a lock failure condition occurs.
            /// </summary>
            protected virtual void ReportLockFailure(
                int millisecondsTimeout,
                string callerFilePath,
                int callerLineNumber,
                Lock blocker)
            {
                // Skipping two frames leaves this method and EnterImpl out of the trace, so it
                // starts at Enter or TryEnter.
                StackTrace st = new StackTrace(2, fNeedFileInfo: true);
                Logger.Error(
                    $"Failed to acquire lock after {millisecondsTimeout}ms @ {callerFilePath}:{callerLineNumber} ({blocker})",
                    new { st });
            }

            protected abstract bool EnterImpl(int millisecondsTimeout);

            protected abstract void ExitImpl();

            public override string ToString()
            {
                // The holder fields are not cleared on release, so after exit this still shows the
                // last holder.
                return $"'{_name}' held by {_currentCallerFilePath}:{_currentCallerLineNumber}" ;
            }
        }
    }
}
