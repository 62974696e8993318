using System;

namespace Dratavo.Logging
{
	/// <summary>
	/// Unix times of a DateTime as the app's models carry them: seconds (ToUnix) or milliseconds
	/// (ToUnixMs) since 1970-01-01 UTC; local and unspecified times are taken as local time.
	/// Dates before 1970 give negative values.
	/// </summary>
	public static class DateTimeEx
	{
		private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		public static double ToUnix(this DateTime value) => (ToUtc(value) - Epoch).TotalSeconds;

		public static double ToUnixMs(this DateTime value) => (ToUtc(value) - Epoch).TotalMilliseconds;

		private static DateTime ToUtc(DateTime value) => value.Kind == DateTimeKind.Utc ? value : value.ToUniversalTime();
	}
}
