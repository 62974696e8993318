namespace Dratavo.Common.Extensions
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Threading;
    using System.Threading.Tasks;

    using Dratavo.Logging;

    [SuppressMessage("Maintainability", "", Justification = "This class is from within the framework")]
    public static class TaskEx
    {
        #region Fields

        // Cached commonly-used readonly Task constants.
        public static readonly Task CompletedTask = FromResult(false);

        #endregion Fields

        /// <summary>System.Threading.Timeout with the unsigned infinite of later frameworks.</summary>
        private static class Timeout
        {
            public const int Infinite = System.Threading.Timeout.Infinite;
            public const uint UnsignedInfinite = unchecked((uint)System.Threading.Timeout.Infinite);
        }

        #region Methods

        /// <summary>Returns a Task that's already been completed successfully.</summary>
        public static Task<T> FromResult<T>(T value)
        {
            var tcs = new TaskCompletionSource<T>();
            tcs.SetResult(value);
            return tcs.Task;
        }

        private static Task Run(Action action, CancellationToken cancellationToken)
        {
            // Scheduler is forced to Default so work never runs on a caller's custom scheduler.
            return Task.Factory.StartNew(action, cancellationToken, TaskCreationOptions.None, TaskScheduler.Default);
        }

        private static Task<TResult> Run<TResult>(Func<TResult> function, CancellationToken cancellationToken)
        {
            return Task.Factory.StartNew(function, cancellationToken, TaskCreationOptions.None, TaskScheduler.Default);
        }

        public static Task TryRun(Action action, string message = null, object data = null)
        {
            return TryRun(action, CancellationToken.None, message, data);
        }

        /// <summary>
        /// Exceptions are logged and swallowed, so the returned task never faults; it can still be
        /// canceled before it starts.
        /// </summary>
        public static Task TryRun(Action action, CancellationToken cancellationToken, string message = null, object data = null)
        {
            return Run(() =>
                        {
                            try
                            {
                                action();
                            }
                            catch (Exception ex)
                            {
                                Logger.Error(ex, message, data);
                            }
                        },
                        cancellationToken);
        }

        public static Task<T> TryRun<T>(Func<T> function, string message = null, object data = null)
        {
            // A failure yields default(T), so callers cannot tell a failure from a real default
            // result.
            return TryRun(default(T), function, CancellationToken.None, message, data);
        }

        /// <summary>
        /// exceptionResult is returned in place of a thrown exception after logging.
        /// </summary>
        public static Task<TResult> TryRun<TResult>(TResult exceptionResult, Func<TResult> function, CancellationToken cancellationToken, string message = null, object data = null)
        {
            return Run<TResult>(() =>
                                {
                                    try
                                    {
                                        return function();
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Error(ex, message, data);
                                        return exceptionResult;
                                    }
                                },
                                cancellationToken);
        }

        #endregion Methods

        /// <summary>Creates a Task that will complete after a time delay.</summary>
        /// <param name="millisecondsDelay">The number of milliseconds to wait before completing the returned task.</param>
        /// <param name="callback">The action to take once the completion event has expired</param>
        /// <param name="state">The object to be send to the callback function</param>
        /// <returns>A Task that represents the time delay.</returns>
        /// <exception cref="T:System.ArgumentOutOfRangeException">
        /// The <paramref name="millisecondsDelay"/> argument must be non-negative or -1.
        /// </exception>
        public static Task Delay(int millisecondsDelay, CancellationToken cancellationToken, TimerCallback callback = null, object state = null)
        {
            // -1 means infinite; the uint cast maps it to Timeout.UnsignedInfinite, so the task
            // then completes only on cancellation.
            if (millisecondsDelay < -1)
                throw new ArgumentOutOfRangeException(nameof(millisecondsDelay), "Must be >= -1");
            return new TaskTimer(callback, state, (uint)millisecondsDelay, Timeout.UnsignedInfinite, cancellationToken).Task;
        }

        #region Nested Types

        /// <summary>Provides a timer used for implementation of the Task.Delay method.</summary>
        private sealed class TaskTimer : TaskCompletionSource<bool>
        {
            #region Fields

            private readonly TimerCallback _callback;

            private readonly uint _period;

            private readonly object _state;

            private readonly CancellationToken _token;

            private CancellationTokenRegistration _registration;

            private Timer _timer;

            #endregion Fields

            #region Constructors

            /// <summary>Initializes the task timer and starts it if dueTime is non-zero.</summary>
            public TaskTimer(TimerCallback callback, object state, uint dueTime, uint period, CancellationToken token)
            {
                // With no due time the callback could never run, so this combination is rejected.
                if (dueTime == Timeout.UnsignedInfinite && callback != null)
                {
                    throw new ArgumentException("callback will never execute with an infinite dueTime");
                }

                // A repeating period only makes sense when there is a callback to repeat.
                if (callback == null && period != Timeout.UnsignedInfinite)
                {
                    throw new ArgumentException("callback required when a period is used");
                }

                // An already-canceled token completes the task at once, without a timer or
                // registration.
                if (token.IsCancellationRequested)
                {
                    this.SetCanceled();
                }
                else if (dueTime == 0 && callback == null)
                {
                    this.SetResult(true);
                }
                else
                {
                    _callback = callback;
                    _state = state;
                    _period = period;
                    _token = token;
                    if (token.CanBeCanceled)
                    {
                        // The registration is disposed in Complete so the token does not keep this
                        // timer alive.
                        _registration = token.Register(s => ((TaskTimer)s).Canceled(), this);
                    }

                    if (dueTime != Timeout.UnsignedInfinite)
                    {
                        // The timer fires once; periodic repeats are rearmed by Fire via Change.
                        _timer = new Timer(s => ((TaskTimer)s).Fire(), this, dueTime, Timeout.UnsignedInfinite); // System.Threading.Timer holds a strong reference to this, keeping it alive
                    }
                }
            }

            #endregion Constructors

            #region Methods

            /// <summary>Completes the task or callback in the canceled state.</summary>
            private void Canceled()
            {
                // TrySetCanceled guards against racing with Fire; only the winner cleans up.
                if (this.TrySetCanceled())
                {
                    this.Complete();
                }
            }

            /// <summary>Completes the task in the completed state or invokes the callback.</summary>
            private void Fire()
            {
                bool completeTask = false;
                bool canceled = _token.IsCancellationRequested;
                // With a callback, the task is not completed here; it completes after the callback
                // runs.
                bool delayCompletion = canceled || _callback == null;

                completeTask = canceled ? this.TrySetCanceled() :
                               _callback == null && this.TrySetResult(true);

                if (!delayCompletion)
                {
                    try
                    {
                        _callback(_state);

                        // With a period, the task stays incomplete and the timer is rearmed, so
                        // only cancellation or a callback exception ends it.
                        if (_period != Timeout.UnsignedInfinite)
                        {
                            _timer.Change(_period, Timeout.UnsignedInfinite);
                        }
                        else
                        {
                            // Don't let errors in the callback cause the task to be completed multiple times.
                            // This also enables the callback to cancel its own delay.
                            completeTask = this.TrySetResult(true);
                        }
                    }
                    catch (Exception exc)
                    {
                        // A throwing callback faults the task and ends any periodic repeat.
                        completeTask = this.TrySetException(exc);
                    }
                }

                if (completeTask)
                {
                    this.Complete();
                }
            }

            /// <summary>Finishes the timer task.</summary>
            private void Complete()
            {
                // Disposing a default registration is a no-op, so this is fine when the token
                // could not be canceled.
                _registration.Dispose();

                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null; // prevent rooting
                }
            }

            #endregion Methods
        }

        #endregion Nested Types
    }
}
