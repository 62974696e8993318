/*
 * Contract for a startup run exposing its tasks, remaining retry time and immediate retry.
 */
using System;
using Dratavo.Radium.Core;

namespace Dratavo.Radium.Startup
{
	public interface IStartupProcess
	{
		TimeSpan RetryTimeRemaining { get; }
		StartupTask[] Tasks { get; }

		void RetryImmediately();
	}
}
