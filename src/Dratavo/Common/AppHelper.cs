/*
 * Runs code on the application's main UI dispatcher from any thread and logs failures instead of
 * throwing them. BeginInvoke queues the work and returns at once. Invoke runs the work inline when
 * the caller already has dispatcher access; otherwise it queues the work, waits a bounded time and
 * returns the result or default. Both queued paths wrap the delegate so its exceptions are logged.
 * Before a cross-thread wait, any locks the caller holds are logged.
 */
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Threading;

namespace Dratavo.Common
{
    using Dratavo.Common.Threading;
    using Dratavo.Logging;
    using System;
    using System.Linq;
    using System.Threading;
    using System.Windows;

    public static class AppHelper
    {
        /// <summary>
        /// Milliseconds Invoke waits for an Action; Func calls get the longer InvokeResultTimeout.
        /// </summary>
        const int InvokeTimeout = 10000;
        const int InvokeResultTimeout = 30000;

        #region Properties (2) 

        public static Dispatcher MainDispatcher
        {
            get
            {
                // Falls back to the calling thread's dispatcher when there is no WPF application
                // or its dispatcher is null.
                var dispatcher = ApplicationDispatcher() ?? Dispatcher.CurrentDispatcher;
                if (dispatcher == null) { throw new Exception("No dispatcher!"); }
                return dispatcher;
            }
        }

        // Without a WPF application (the macOS shell, or Mono, which has no PresentationFramework)
        // the calling thread's own dispatcher is used.
        private static Dispatcher ApplicationDispatcher()
        {
            try
            {
                return CurrentApplicationDispatcher();
            }
            catch (FileNotFoundException)
            {
                return null;
            }
        }

        /// <summary>
        /// Kept out of line so the Application type is resolved only when this method is compiled,
        /// inside the caller's try. A missing assembly then surfaces there as
        /// FileNotFoundException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Dispatcher CurrentApplicationDispatcher()
        {
            return Application.Current?.Dispatcher;
        }

        public static SynchronizationContext UIContext { get; set; }

        #endregion Properties 

        #region Methods (11) 

        // Public Methods (7) 

        public static bool CheckAccess()
        {
            try
            {
                return MainDispatcher.CheckAccess();
            }
            catch (Exception ex)
            {
                // Reporting no access on failure makes Invoke queue and wait rather than run
                // inline.
                Logger.Error(ex);
                return false;
            }
        }

        public static void BeginInvoke(Action action, string message = null)
        {
            BeginInvoke(DispatcherPriority.Normal, action, message);            
        }

        public static void BeginInvoke(DispatcherPriority priority, Action action, string message = null)
        {
            // Exceptions from queued work are logged by the wrapper, so they never reach the
            // dispatcher's own exception handling.
            action = Wrap(action);

            try
            {
                MainDispatcher?.BeginInvoke(priority, action);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, message);
            }            
        }

        public static void Invoke(Action action, string message = null)
        {
            // Send is the highest dispatcher priority, so the work runs ahead of other queued
            // items.
            Invoke(DispatcherPriority.Send, action, message);
        }

        public static void Invoke(DispatcherPriority priority, Action action, string message = null)
        {
            try
            {
                var dispatcher = MainDispatcher;
                if (dispatcher != null)
                {
                    // Running inline on the dispatcher thread avoids waiting on an operation
                    // queued behind the current one.
                    if (CheckAccess())
                    {
                        // Not wrapped here; an exception is caught below and logged with the
                        // message.
                        action.Invoke();
                    }
                    else
                    {
                        CheckForLocks();

                        DispatcherOperation operation = dispatcher.BeginInvoke(priority, Wrap(action));
                        // On timeout the operation stays queued and may still run later.
                        TryInvoke(nameof(Invoke), InvokeTimeout, operation);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, message);
            }
        }

        private static Action Wrap(Action action)
        {
            return () =>
            {
                try
                {
                    action.Invoke();
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            };
        }

        public static T Invoke<T>(Func<T> func, string message = null)
        {
            return Invoke(DispatcherPriority.Send, func, message);
        }

        public static T Invoke<T>(DispatcherPriority priority, Func<T> func, string message = null)
        {
            try
            {
                var dispatcher = MainDispatcher;
                if (dispatcher != null)
                {
                    if (CheckAccess())
                    {
                        // An exception here is caught by the outer handler, which logs it and
                        // returns default.
                        return func();
                    }
                    else
                    {
                        CheckForLocks();

                        var operation = dispatcher.BeginInvoke(priority, Wrap(func));
                        var result = TryInvoke(nameof(Invoke) + "<T>", InvokeResultTimeout, operation);
                        // A timeout yields null, so an int result becomes 0 rather than a cast
                        // failure.
                        return result == null ? default(T) : (T)result;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, message);
            }

            return default(T);
        }

        private static Func<T> Wrap<T>(Func<T> func)
        {
            return () =>
            {
                try
                {
                    return func.Invoke();
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    return default(T);
                }
            };
        }

        private static void CheckForLocks()
        {
            var locks = LockManager.GetHeldLocks();
            // Null means the calling thread holds no tracked locks.
            if (locks != null)
            {
                Logger.Error("Invoke called while holding locks", locks.Select(x => x.ToString()));
            }
        }

        private static object TryInvoke(string name, int timeout, DispatcherOperation op)
        {
            var status = op.Wait(TimeSpan.FromMilliseconds(timeout));
            // Completed and Aborted fall through; only work not yet finished counts as a timeout.
            if(status == DispatcherOperationStatus.Pending || status == DispatcherOperationStatus.Executing)
            {
                // Skipping two frames drops TryInvoke and the Invoke overload that called it.
                StackTrace stackTrace = new StackTrace(2, true);
                Logger.Error($"{name} timeout after {timeout}ms", new { StackTrace = stackTrace });

                return null;
            }

            // The operation is neither pending nor executing here, so this wait returns without blocking.
            op.Wait();

            // Null for an Action, or when the operation was aborted.
            return op.Result;
        }

        #endregion Methods 
    }
}
