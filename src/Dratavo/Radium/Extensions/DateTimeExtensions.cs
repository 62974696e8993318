/*
 * Reports whether at least timeInterval has passed since originalTime, read as UTC; an
 * originalTime in the future gives false.
 */
using System;

namespace Dratavo.Radium.Extensions
{
    public static class DateTimeExtensions
    {
        public static bool HasTimeIntervalElapsedUtc(this DateTime originalTime, TimeSpan timeInterval)
        {
            return DateTime.UtcNow.Subtract(originalTime).TotalSeconds >= timeInterval.TotalSeconds;
        }
    }
}
