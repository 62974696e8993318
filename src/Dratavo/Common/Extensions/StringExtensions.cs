/*
 * String helpers for formatting, quoting, suffix checks, HTML tag wrapping and path comparison,
 * plus an attribute that carries a string value.
 */
namespace Dratavo.Common.Extensions
{
    using System;
    using System.IO;
    using System.Linq;

    public static class StringExtensions
    {
        #region Fields

        private const int HEX_BASE = 16;

        #endregion Fields

        #region Methods

        public static string FormatWith(this string target, params object[] args)
        {
            return string.Format(target, args);
        }

        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static bool HasWhitespace(this string value)
        {
            // Only the space character counts; tabs and newlines do not, and null gives false.
            return value?.Contains(" ") ?? false;
        }

        public static string WrapInQuotes(this string value)
        {
            if (value == null)
            {
                return value;
            }

            // A value that both starts and ends with a quote is kept as is, so a lone " is
            // returned unchanged.
            return value.StartsWith("\"") && value.EndsWith("\"") ? value : $"\"{value}\"";
        }

        public static bool EndsWithAny(this string str, params string[] possibleEndings)
        {
            if (possibleEndings == null || possibleEndings.Length == 0)
            {
                throw new ArgumentException("You must supply possible endings to EndsWith", nameof(possibleEndings));
            }

            // The method group binds to the culture-sensitive string.EndsWith(string) overload.
            return possibleEndings.Any(str.EndsWith);
        }

        public static string WrapHtmlTag(this string content, string tag)
        {
            int index = tag.IndexOf(" ", StringComparison.InvariantCultureIgnoreCase);
            // The closing tag keeps only the text before the first space, so attributes appear
            // only in the opening tag: "a href=x" gives <a href=x>content</a>.
            string closeTag = index == -1 ? tag.Trim() : tag.Trim().Substring(0, index);
            return $"<{tag}>{content}</{closeTag}>";
        }

        public static bool IsSamePath(this string path1, string path2)
        {
            if (path1 == null || path2 == null)
            {
                return false;
            }

            // Forward slashes become backslashes, and both paths are made absolute (relative ones
            // against the current directory) before a case-insensitive ordinal compare. A null on
            // either side gives false.
            string left = Path.GetFullPath(path1.Replace('/', '\\'));
            string right = Path.GetFullPath(path2.Replace('/', '\\'));

            return left.Equals(right, StringComparison.OrdinalIgnoreCase);
        }

        #endregion Methods
    }

    /// <summary>
    /// Attaches a string to whatever it decorates; derived classes may replace it through the
    /// protected setter.
    /// </summary>
    public class StringValueAttribute : Attribute
    {
        #region Constructors

        public StringValueAttribute(string value)
        {
            this.StringValue = value;
        }

        #endregion Constructors

        #region Properties

        public string StringValue { get; protected set; }

        #endregion Properties
    }
}
