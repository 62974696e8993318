/*
 * Error categories and severity levels for Sentinel logs, each numbered from zero in declared
 * order.
 */
namespace Twitch.Sentinel.Models
{
	public enum SentinelLogErrorType
	{
		Uncaught,
		Caught,
		Fatal
	}

	public enum SentinelLogLevel
	{
		Debug,
		Info,
		Warn,
		Error,
		Fatal
	}
}
