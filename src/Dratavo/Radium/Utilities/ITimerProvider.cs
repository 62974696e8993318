/*
 * Factory contract whose Create method returns a System.Timers.Timer for callers to configure.
 */
using System.Timers;

namespace Dratavo.Radium.Utilities
{
	public interface ITimerProvider
	{
		System.Timers.Timer Create();
	}
}
