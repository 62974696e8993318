using System;

namespace Dratavo.Logging
{
	/// <summary>
	/// Unix times of a DateTime as the app's models carry them: seconds (ToUnix) or milliseconds
	/// (ToUnixMs) since 1970-01-01 UTC, whole units; local and unspecified times are taken as local time.
	/// Dates before 1970 give negative values.
	/// </summary>
	public static class DateTimeEx
	{
		private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		public static long ToUnix(this DateTime value) => (long)(ToUtc(value) - Epoch).TotalSeconds;

		public static long ToUnixMs(this DateTime value) => (long)(ToUtc(value) - Epoch).TotalMilliseconds;

		private static DateTime ToUtc(DateTime value) => value.Kind == DateTimeKind.Utc ? value : value.ToUniversalTime();
	}
}
