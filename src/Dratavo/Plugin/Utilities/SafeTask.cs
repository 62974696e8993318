/*
 * Runs an action on the thread pool and turns any exception into a failed CallbackResult that
 * carries the exception's message. On success it invokes nothing, so the action itself must call
 * the callback.
 */
using Dratavo.Plugin.Models;
using System;
using System.Threading.Tasks;

namespace Dratavo.Plugin.Utilities
{
    internal class SafeTask
    {
        public static Task Run(Action action,Callback callback = null) {
            try {
                // The inner catch handles exceptions from the action. This includes an exception
                // thrown by the callback inside the action, in which case the callback is called a
                // second time with failure.
                return Task.Run(() => {
                    try {
                        action();
                    } catch(Exception e) {
                        callback?.Invoke(new CallbackResult(success: false) { error = e.Message });
                    }
                });
            } catch(Exception e) {
                // This catch covers only Task.Run itself throwing before the task starts. It
                // reports the failure and returns null instead of a task.
                callback?.Invoke(new CallbackResult(success: false){ error = e.Message });
                return null;
            }
        }

        /// <summary>
        /// Same behavior as the non-generic Run, but the failure is reported as
        /// CallbackResult&lt;T&gt; so typed callbacks get the matching result type with data left
        /// at its default.
        /// </summary>
        public static Task Run<T>(Action action, Callback<T> callback = null)
        {
            try
            {
                return Task.Run(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        callback?.Invoke(new CallbackResult<T>(success: false, error: e.Message));
                    }
                });
            }
            catch (Exception e)
            {
                callback?.Invoke(new CallbackResult<T>(success: false, error: e.Message));
                return null;
            }
        }
    }
}
