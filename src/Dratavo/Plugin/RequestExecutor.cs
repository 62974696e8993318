using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using FenlaLia.Contract;
using Dratavo.Common.Sentry;
using Dratavo.Common.Threading;
using Dratavo.Logging;
using Dratavo.Radium.Games.Instance;
using Dratavo.Radium.Utilities;
using JetBrains.Annotations;

namespace Dratavo.Plugin
{
    /// <summary>
    /// Runs host requests on the injected task runner and turns each outcome into a callback.
    /// Exceptions are logged and reported, never rethrown, so the returned task completes even when
    /// the action fails.
    /// </summary>
    internal class RequestExecutor : IRequestExecutor
    {
        #region Plugin Response Handling

        private readonly ILogger _logger;
        private readonly ISentryService _sentryService;
        private readonly ITaskRunner _taskRunner;

        /// <summary>
        /// These exception types are still logged and passed to the callback, but the non-generic
        /// HandleError does not send them to Sentry.
        /// </summary>
        private readonly Type[] _filteredExceptions = new[] { typeof(ReasonException), typeof(GameInstanceNotFoundException) };

        /// <summary>
        /// Constructs a <see cref="RequestExecutor"/> given a specified <see cref="ILogger"/>
        /// </summary>
        /// <param name="logger">The logger</param>
        /// <param name="taskRunner">A task runner to use for running async actions</param>
        public RequestExecutor(ILogger logger, ISentryService sentryService, ITaskRunner taskRunner)
        {
            _logger = logger;
            _sentryService = sentryService;
            _taskRunner = taskRunner;
        }

        #region ExecuteWith Request with executor type

        /// <summary>
        /// Exectues a generic action
        /// </summary>
        /// <param name="action">Generic <see cref="Action"/></param>
        public async Task ExecuteAsync(Action action, [CallerMemberName] string callerMethodName = "")
        {
            // No callback exists here, so a failure only reaches the log and Sentry.
            await _taskRunner.Run(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    HandleError(ex, null, callerMethodName);
                }
            });
        }

        /// <summary>
        /// Exectues a generic action
        /// </summary>
        /// <param name="action">Generic <see cref="Action"/></param>
        public async Task ExecuteAsync(Action action, Action<CallbackResult> callback, [CallerMemberName] string callerMethodName = "")
        {
            await _taskRunner.Run(() =>
            {
                try
                {
                    action();
                    // Success is reported only after the action returns, so the callback sees
                    // either success or an error, never both. If the callback itself throws, the
                    // catch below calls it again with an error.
                    callback?.Invoke(new CallbackResult(true, "", ""));
                }
                catch (Exception ex)
                {
                    HandleError(ex, callback, callerMethodName);
                }
            });
        }

        /// <summary>
        /// Exectues a generic action
        /// </summary>
        /// <param name="action">Generic <see cref="Action"/></param>
        /// <param name="callback">Callback <see cref="Action"/> that is called with the result of the <paramref name="action"/> func</param>
        public async Task ExecuteAsync(Func<Task> action, Action<CallbackResult> callback, [CallerMemberName] string callerMethodName = "")
        {
            // The async lambda keeps the try/catch around the awaited action, so faults from the
            // awaited task are caught here as well.
            await _taskRunner.Run(async () =>
            {
                try
                {
                    await action();
                    callback?.Invoke(new CallbackResult(true, "", ""));
                }
                catch (Exception ex)
                {
                    HandleError(ex, callback, callerMethodName);
                }
            });
        }

        /// <summary>
        /// Executes an async Func
        /// </summary>
        /// <typeparam name="TResult">The type of data passed back from the callback</typeparam>
        /// <param name="action">The async <see cref="Func{Task}"/> to execute</param>
        /// <param name="callback">The callback to call with the resulting data</param>
        public async Task ExecuteAsync<TResult>(Func<Task<TResult>> action, Action<CallbackResult<TResult>> callback, [CallerMemberName] string callerMethodName = "")
        {
            await _taskRunner.Run(async () =>
            {
                try
                {
                    var result = await action();
                    // A null result is sent as success with null data.
                    callback?.Invoke(new CallbackResult<TResult>(true, "", "")
                    {
                        data = result,
                    });
                }
                catch (Exception ex)
                {
                    HandleError(ex, callback, callerMethodName);
                }
            });
        }

        /// <summary>
        /// Executes a non-blocking action without performing a callback to the client
        /// </summary>
        /// <param name="action">Generic <see cref="Action"/></param>
        public async Task ExecuteAsync(Func<Task> action)
        {
            // There is no try/catch here. An exception from the action stays in the task returned
            // by the runner and is rethrown by the await in this method.
            await _taskRunner.Run(async () =>
            {
                await action();
            });
        }

        /// <summary>
        /// Exectues a generic action
        /// </summary>
        /// <typeparam name="TResult">The type of data passed back from the callback</typeparam>
        /// <param name="action">Generic <see cref="Func{}"/> to execute that returns a response of type <typeparamref name="TResult"/></param>
        /// <param name="callback">Callback <see cref="Action{}"/> that is called with the result of the <paramref name="action"/> func</param>
        public async Task ExecuteAsync<TResult>(Func<TResult> action, Action<CallbackResult<TResult>> callback, [CallerMemberName] string callerMethodName = "")
        {
            await _taskRunner.Run(() =>
            {
                try
                {
                    var result = action();
                    callback?.Invoke(new CallbackResult<TResult>(true, "", "")
                    {
                        data = result,
                    });
                }
                catch (Exception ex)
                {
                    HandleError(ex, callback, callerMethodName);
                }
            });
        }

        #endregion

        /// <summary>
        /// Handles an exception that occurred during an API request and, if present, calls the <paramref name="callback"/> with error details
        /// </summary>
        /// <param name="exception">The <see cref="Exception"/> that occurred during the API request</param>
        /// <param name="callback">(Optional) Callback function called when an error occurs</param>
        public void HandleError(Exception exception, [CanBeNull] Action<CallbackResult> callback = null, string callerName = "")
        {
            // Always logs first, so an error is recorded even if the Sentry call or the callback
            // then throws.
            _logger.Error(exception, $"An error occurred during {callerName}");

            if (!_filteredExceptions.Any(filteredType => filteredType.IsInstanceOfType(exception)))
                _sentryService.CaptureException(exception);

            if (callback != null)
            {
                // The message field holds only exception.Message. The full text, including the
                // stack trace, goes in exception, and errorReason is empty unless the exception is
                // a ReasonException.
                callback(new CallbackResult(false, exception.Message, "")
                {
                    exception = exception.ToString(),
                    errorReason = (exception as ReasonException)?.Reason ?? "",
                });   
            }
        }

        /// <summary>
        /// Handles an exception that occurred during an API request and, if present, calls the <paramref name="callback"/> with error details
        /// </summary>
        /// <param name="exception">The <see cref="Exception"/> that occurred during the API request</param>
        /// <param name="callback">(Optional) Callback function called when an error occurs</param>
        private void HandleError<TResult>(Exception exception, [CanBeNull] Action<CallbackResult<TResult>> callback = null, string callerName = "")
        {
            // Unlike the non-generic overload, this one never calls _sentryService, so failures
            // from result-returning requests are only logged and passed to the callback.
            _logger.Error(exception, $"An error occurred during {callerName}");
            callback?.Invoke(new CallbackResult<TResult>(false, exception.Message, "")
            {
                exception = exception.ToString(),
                errorReason = (exception as ReasonException)?.Reason ?? "",
            });
        }

        #endregion
    }
}
