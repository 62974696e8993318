/*
 * String helpers for non-Latin detection, suffix appending with overlap, right-substring and
 * truncation; WithEnding relies on Right to pick each candidate suffix.
 */
using System;
using System.Linq;

namespace Dratavo.Extensions
{
    public static class StringExtensions
    {
        public static bool HasNonLatinChar(this string str)
        {
            // A null string yields false because the null-conditional result is compared to true.
            return str?.Any(c => c.IsNonLatinChar()) == true;
        }

        public static string WithEnding(this string str, string ending)
        {
            if (str == null)
            {
                return ending;
            }

            string strWithEnding = str;
            // Tries appending the last i chars of ending, from none upward, returning the first
            // result that ends with it; ab with bc stops at i=1, giving abc.
            for (int i = 0; i <= ending.Length; ++i)
            {
                string proceedingStr = strWithEnding + ending.Right(i);
                if (proceedingStr.EndsWith(ending))
                {
                    return proceedingStr;
                }
            }

            return strWithEnding;
        }

        public static string Right(this string value, int length)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            if (length < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(length), length, "Length is less than zero");
            }

            // A length at or beyond the string's length returns it whole.
            return (length >= value.Length) ? value : value.Substring(value.Length - length);
        }

        public static string Truncate(this string value, int maxLength = 128)
        {
            if (value.Length > maxLength)
            {
                return value.Substring(0, maxLength);
            }
            return value;
        }
    }
}
