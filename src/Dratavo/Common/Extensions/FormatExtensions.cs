using System;
using System.Collections.Concurrent;

namespace Dratavo.Common.Extensions
{
    public static class FormatExtensions
    {
        /// <summary>
        /// string.Format that never throws: a format the arguments don't fit gives the format
        /// text followed by the arguments.
        /// </summary>
        public static string TryFormat(this string format, params object[] args)
        {
            try
            {
                return string.Format(format, args);
            }
            catch (FormatException)
            {
                return format + " [" + string.Join(", ", args ?? new object[0]) + "]";
            }
        }

        /// <summary>
        /// Drops the oldest items until at most maxCount are left.
        /// </summary>
        public static void Prune<T>(this ConcurrentQueue<T> queue, int maxCount)
        {
            while (queue.Count > maxCount && queue.TryDequeue(out _))
            {
            }
        }

        /// <summary>
        /// Drops every item.
        /// </summary>
        public static void Purge<T>(this ConcurrentQueue<T> queue)
        {
            while (queue.TryDequeue(out _))
            {
            }
        }
    }
}
