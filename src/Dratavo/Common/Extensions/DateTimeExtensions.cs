using System;

namespace Dratavo.Common.Extensions
{
	public static class DateTimeExtensions
	{
		/// <remarks>
		/// 1970-01-01
		/// </remarks>
		private static readonly DateTime Epoch = new DateTime(1970, 1, 1);

		/// <summary>
		/// All dates should be stored in UTC time, this guarantees that the dates we intend on
		/// storing, or did store in the database are ok. If we store a date that isn't in UTC,
		/// .Net always converts it to UTC when storing
		/// </summary>
		public static DateTime NormalizeToUtc(this DateTime value)
		{
			// Unspecified and Utc values are only relabelled as UTC with the clock time unchanged;
			// only Local values are shifted.
			if (value.Kind != DateTimeKind.Local)
			{
				return DateTime.SpecifyKind(value, DateTimeKind.Utc);
			}
			else
			{
				return value.ToUniversalTime();
			}
		}

		/// <param name="milliseconds">Milliseconds since 1 January 1970</param>
		/// <returns>Point in time from <paramref name="milliseconds"/></returns>
		public static DateTime FromEpoch(long milliseconds)
		{
			// The result has Kind Unspecified, because Epoch is built without a kind.
			return Epoch + TimeSpan.FromMilliseconds(milliseconds);
		}

		/// <param name="value">Point in time</param>
		/// <returns>Milliseconds since 1 January 1970</returns>
		public static long ToEpoch(this DateTime value)
		{
			// ToUniversalTime treats an Unspecified value as local time and shifts it. The cast
			// truncates fractional milliseconds toward zero.
			return (long)(value.ToUniversalTime() - Epoch).TotalMilliseconds;
		}
		
		/// <summary>
		/// Determines whether dates are in the same day or not.
		/// </summary>
		/// <param name="date">Date to compare.</param>
		/// <param name="otherDate">Other date to compare.</param>
		/// <returns>True if both dates are different; False otherwise.</returns>
		public static bool IsDifferentDay(this DateTime date, DateTime otherDate)
		{
			return date.Date != otherDate.Date;
		}

		/// <summary>
		/// Determines whether dates are in the same local day or not.
		/// </summary>
		/// <param name="date">Date to compare.</param>
		/// <param name="otherDate">Other date to compare.</param>
		/// <returns>True if both dates are different; False otherwise.</returns>
		public static bool IsDifferentLocalDay(this DateTime date, DateTime otherDate)
		{
			// Both values are converted first, so a UTC time late in the evening can fall on the
			// next local day.
			return IsDifferentDay(date.ToLocalTime(), otherDate.ToLocalTime());
		}
	}
}
