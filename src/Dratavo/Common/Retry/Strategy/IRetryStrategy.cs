/*
 * Contract giving an attempt count and the wait between retries.
 */
namespace Dratavo.Common.Retry.Strategy
{
    using System;

    public interface IRetryStrategy
    {
        int NumberOfAttempts { get; }

        TimeSpan GetRetryInterval();
    }
}
