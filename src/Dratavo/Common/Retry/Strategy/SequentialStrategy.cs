/*
 * Retry strategy that allows a fixed number of attempts and returns the same interval, given in
 * seconds, before every retry.
 */
using Dratavo.Logging;
using System;

namespace Dratavo.Common.Retry.Strategy
{
	public class SequentialStrategy : IRetryStrategy
	{
		private readonly int _numberOfAttempts;
		private TimeSpan _retryInterval;

		int IRetryStrategy.NumberOfAttempts => _numberOfAttempts;

		public SequentialStrategy(int numberOfAttempts = 3, int retryInterval = 5)
		{
			_numberOfAttempts = numberOfAttempts;
			_retryInterval = TimeSpan.FromSeconds(retryInterval);
		}

		TimeSpan IRetryStrategy.GetRetryInterval()
		{
			return _retryInterval;
		}
	}
}
