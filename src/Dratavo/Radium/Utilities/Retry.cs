using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Common.Retry.Strategy;
using Dratavo.Logging;

namespace Dratavo.Radium.Utilities
{
    /// <summary>
    /// Retry
    /// </summary>
    public static class Retry
    {
        /// <summary>
        /// Do something, catching any errors until the number of tries have been exhausted
        /// Use Thread.Sleep() to pause between retries, blocking the calling thread
        /// </summary>
        /// <param name="action">Is done many times (or until completed without an exception)</param>
        /// <param name="retryInterval">How long to wait inbetween executions</param>
        /// <param name="retryCount">Amount of times to execute</param>
        public static void Do(Action action, TimeSpan retryInterval, string description, int retryCount = 3)
        {
            // The action is wrapped as a Func returning null so the void overload shares the
            // generic retry loop.
            Do<object>(() =>
            {
                action();
                return null;
            }, retryInterval, description, retryCount);
        }
        /// <summary>
        /// Do something, catching any errors until the number of tries have been exhausted
        /// Use Thread.Sleep() to pause between retries, blocking the calling thread
        /// </summary>
        /// <param name="action">Is done many times (or until completed without an exception)</param>
        public static void Do(Action action, IRetryStrategy retryBackoffStrategy, string description, Func<Exception, bool> shouldExclude = null)
        {
            Do<object>(() =>
            {
                action();
                return null;
            }, retryBackoffStrategy, description, shouldExclude);
        }


        /// <summary>
        /// Do something, catching any errors until the number of tries have been exhausted
        /// Use Thread.Sleep() to pause between retries, blocking the calling thread
        /// </summary>
        /// <param name="action">Is done many times (or until completed without an exception),
        /// and whose result is returned</param>
        /// <param name="retryInterval">How long to wait inbetween executions</param>
        /// <param name="retryCount">Amount of times to execute</param>
        /// <param name="description"></param>
        /// <returns>The result of the action</returns>
        public static T Do<T>(Func<T> action, TimeSpan retryInterval, string description, int retryCount = 3)
        {
            List<Exception> exceptions = new List<Exception>();

            // retryCount is the total number of attempts, not the number of retries. A value of 0
            // or less never calls action and throws an empty AggregateException.
            for (int attempted = 0; attempted < retryCount; attempted++)
            {
                try
                {
                    Logger.Info($"Attempt #{attempted + 1} of {retryCount} on {description}");

                    return action();
                }
                catch (Exception ex)
                {
                    exceptions.Add(ex);
                    // The thread also sleeps after the final failed attempt, which delays the
                    // throw by one interval.
                    Thread.Sleep(retryInterval);
                }
            }

            throw new AggregateException(exceptions);
        }

        /// <summary>
        /// Do something, catching any errors until the number of tries have been exhausted
        /// Use Thread.Sleep() to pause between retries, blocking the calling thread
        /// </summary>
        /// <param name="action">Is done many times (or until completed without an exception),
        /// and whose result is returned</param>
        public static T Do<T>(Func<T> action, IRetryStrategy retryBackoffStrategy, string description, Func<Exception, bool> shouldExclude = null)
        {
            // Checks for a null strategy and a positive attempt count before the do-while loop,
            // which would otherwise always run at least once.
            VerifyStrategyParameters(retryBackoffStrategy);

            List<Exception> exceptions = new List<Exception>();
            int currentAttempt = 0;
            do
            {
                currentAttempt++;
                try
                {
                    Logger.Info($"Attempt #{currentAttempt} of {retryBackoffStrategy.NumberOfAttempts} on {description}");

                    return action();
                }
                catch (Exception ex)
                {
                    // An excluded exception stops retrying at once by jumping the counter to the
                    // limit. It is still added to the AggregateException.
                    if (shouldExclude != null && shouldExclude(ex))
                    {
                        Logger.Warn(ex.Message);
                        exceptions.Add(ex);
                        currentAttempt = retryBackoffStrategy.NumberOfAttempts;
                    }
                    else
                    {
                        exceptions.Add(ex);
                        // GetRetryInterval is called once per failure, so a backoff strategy can
                        // grow the wait between attempts.
                        Thread.Sleep(retryBackoffStrategy.GetRetryInterval());
                    }
                }

            } while (currentAttempt < retryBackoffStrategy.NumberOfAttempts);

            throw new AggregateException(exceptions);
        }

        public static Task DoAsync(Func<Task> action, IRetryStrategy retryBackoffStrategy, string description, Func<Exception, bool> shouldExclude = null)
        {
            return DoAsync(
                async () =>
                {
                    await action();
                    // The lambda returns a Task as its value, so the generic overload runs with T
                    // as Task. The void overload discards that result.
                    return Task.FromResult((object)null);
                }, retryBackoffStrategy, description, shouldExclude);
        }

        public static async Task<T> DoAsync<T>(Func<Task<T>> action, IRetryStrategy retryBackoffStrategy, string description, Func<Exception, bool> shouldExclude = null)
        {
            VerifyStrategyParameters(retryBackoffStrategy);

            List<Exception> exceptions = new List<Exception>();
            int currentAttempt = 0;
            do
            {
                currentAttempt++;
                try
                {
                    Logger.Info($"Attempt #{currentAttempt} of {retryBackoffStrategy.NumberOfAttempts} on {description}");

                    return await action();
                }
                catch (Exception ex)
                {
                    if (shouldExclude != null && shouldExclude(ex))
                    {
                        Logger.Warn(ex.Message);
                        exceptions.Add(ex);
                        currentAttempt = retryBackoffStrategy.NumberOfAttempts;
                    }
                    else
                    {
                        exceptions.Add(ex);
                        // Task.Delay waits without blocking a thread, unlike the Thread.Sleep in
                        // the sync overloads.
                        await Task.Delay(retryBackoffStrategy.GetRetryInterval());
                    }
                }

            } while (currentAttempt < retryBackoffStrategy.NumberOfAttempts);

            throw new AggregateException(exceptions);
        }

        private static void VerifyStrategyParameters(IRetryStrategy retryBackoffStrategy)
        {
            if (retryBackoffStrategy == null)
            {
                throw new ArgumentNullException(nameof(retryBackoffStrategy));
            }

            if (retryBackoffStrategy.NumberOfAttempts <= 0)
            {
                throw new InvalidOperationException("Attempts value must be larger than 0");
            }
        }
    }
}
