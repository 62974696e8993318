/*
 * Contract for running actions, whether synchronous, asynchronous or result-returning, with
 * outcomes reported through CallbackResult callbacks, plus an error handler that takes an optional
 * callback.
 */
using FenlaLia.Contract;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Dratavo.Plugin;

public interface IRequestExecutor
{
    Task ExecuteAsync(Action action, [CallerMemberName] string callerMethodName = "");
    /// <summary>
    /// Only the first and fifth overloads fill in the caller name by themselves through
    /// CallerMemberName. This one and the others get an empty string unless a name is passed.
    /// </summary>
    Task ExecuteAsync(Func<Task> action, Action<CallbackResult> callback, string callerMethodName = "");
    Task ExecuteAsync(Action action, Action<CallbackResult> callback, string callerMethodName = "");
    Task ExecuteAsync<TResult>(Func<TResult> action, Action<CallbackResult<TResult>> callback, string callerMethodName = "");
    Task ExecuteAsync<TResult>(Func<Task<TResult>> action, Action<CallbackResult<TResult>> callback, [CallerMemberName] string callerMethodName = "");
    Task ExecuteAsync(Func<Task> action);
    void HandleError(Exception exception, Action<CallbackResult>? callback = null, string callerName = "");
}
