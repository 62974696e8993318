/*
 * Checks that ExponentialStrategy doubles its retry interval on each call until the maximum. Each
 * call to GetRetryInterval advances the strategy, so the order of the asserts matters: 1 s, 2 s, 4
 * s, then 8 s capped at 5 s.
 */
using System;
using Dratavo.Common.Retry.Strategy;
using Xunit;

namespace Dratavo.Tests.Common
{
    public class RetryStrategyTests
    {
        [Fact]
        public void ExponentialStrategyDoublesUpToTheMaximum()
        {
            IRetryStrategy strategy = new ExponentialStrategy(numberOfAttempts: 4, retryInterval: 1, maxTimeInterval: 5);

            Assert.Equal(4, strategy.NumberOfAttempts);
            Assert.Equal(TimeSpan.FromSeconds(1), strategy.GetRetryInterval());
            Assert.Equal(TimeSpan.FromSeconds(2), strategy.GetRetryInterval());
            Assert.Equal(TimeSpan.FromSeconds(4), strategy.GetRetryInterval());
            Assert.Equal(TimeSpan.FromSeconds(5), strategy.GetRetryInterval());
        }
    }
}
