/*
 * Checks that Retry.Do repeats a throwing action until it returns or the strategy's attempts run
 * out. The exceptions of all failed attempts are gathered into one AggregateException. A predicate
 * can stop retrying at the first exception it matches.
 */
using System;
using Dratavo.Common.Retry.Strategy;
using Dratavo.Radium.Utilities;
using Xunit;

namespace Dratavo.Tests.Common
{
    public class RetryTests
    {
        [Fact]
        public void RetriesUntilTheActionSucceedsWithinTheStrategysAttempts()
        {
            var calls = 0;

            // Calls 1 and 2 throw TimeoutException and call 3 returns "done"; an interval of 0
            // keeps the test from waiting.
            var result = Retry.Do(() => ++calls < 3 ? throw new TimeoutException() : "done", new SequentialStrategy(numberOfAttempts: 3, retryInterval: 0), "test");

            Assert.Equal("done", result);
            Assert.Equal(3, calls);
        }

        [Fact]
        public void StopsAtTheLastAttemptOrAtAnExcludedException()
        {
            var calls = 0;
            // Both attempts fail, so the AggregateException holds one inner exception for each
            // attempt.
            var all = Assert.Throws<AggregateException>(() => Retry.Do(() => { calls++; throw new TimeoutException(); }, new SequentialStrategy(2, 0), "test"));
            Assert.Equal(2, calls);
            Assert.Equal(2, all.InnerExceptions.Count);

            calls = 0;
            // The predicate matches the first exception, so the action runs once even though five
            // attempts are allowed.
            var excluded = Assert.Throws<AggregateException>(() => Retry.Do(() => { calls++; throw new UnauthorizedAccessException(); }, new SequentialStrategy(5, 0), "test", ex => ex is UnauthorizedAccessException));
            Assert.Equal(1, calls);
            Assert.IsType<UnauthorizedAccessException>(Assert.Single(excluded.InnerExceptions));
        }
    }
}
