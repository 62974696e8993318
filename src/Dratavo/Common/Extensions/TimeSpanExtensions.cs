/*
 * Writes a count followed by its unit word into a StringBuilder.
 */
namespace Dratavo.Common.Extensions
{
    using System.Linq;
    using System.Text;

    public static class TimeSpanExtensions
    {
        #region Methods

        /// <summary>
        /// Skips zero or negative values unless force is set. A value of exactly 1 takes the
        /// singular, so 2 with plural "hours" appends "2 hours " with a trailing space.
        /// </summary>
        private static void AppendUnit(StringBuilder sb, int value, string singular, string plural, bool force = false)
        {
            if (value > 0 || force)
            {
                sb.Append(value);
                sb.Append(' ');
                sb.Append(value == 1 ? singular : plural);
                sb.Append(' ');
            }
        }

        #endregion Methods
    }
}
