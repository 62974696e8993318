/*
 * Retry strategy whose interval doubles on each call, capped at a maximum. Its state is never
 * reset, so a later retry sequence on the same instance continues from the last value.
 */
using Dratavo.Logging;
using System;

namespace Dratavo.Common.Retry.Strategy
{
	public class ExponentialStrategy : IRetryStrategy
	{
		private readonly int _numberOfAttempts;
		private TimeSpan _retryInterval;
        private readonly TimeSpan _maxTimeInterval;

		int IRetryStrategy.NumberOfAttempts => _numberOfAttempts;
        private TimeSpan _nextInterval = TimeSpan.FromSeconds(0);

		public ExponentialStrategy(int numberOfAttempts = 3, int retryInterval = 5, int maxTimeInterval = 10)
		{
			_numberOfAttempts = numberOfAttempts;
			_retryInterval = TimeSpan.FromSeconds(retryInterval);
            _maxTimeInterval = TimeSpan.FromSeconds(maxTimeInterval);
        }

		TimeSpan IRetryStrategy.GetRetryInterval()
		{
            // With the defaults, calls return 5s (5+0), then 10s (5+5, not below the 10s cap),
            // then the capped 10s while the stored value grows to 20s and beyond.
            _retryInterval += _nextInterval;
            _nextInterval = _retryInterval;
            return (_retryInterval < _maxTimeInterval) ? _retryInterval : _maxTimeInterval;
		}
	}
}
