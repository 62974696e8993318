using System;
using System.Text;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Dratavo.Common.Extensions
{
	
	public static class CommandLine
	{
		private static readonly String[] EmptyArray = new String[0];

		/// <summary>
		/// Builds a command line given an array of arguments, following escaping conventions.
		/// </summary>
		public static String Build(params String[] args)
		{
			var cmdLine = new StringBuilder();
			foreach (var arg in args)
			{
				if (cmdLine.Length > 0)
				{
					cmdLine.Append(' ');
				}

				cmdLine.Append(Encode(arg));
			}
			return cmdLine.ToString();
		}

		/// <summary>
		/// Encodes an argument for passing into a program.
		/// </summary>
		public static String Encode(String value)
		{
			if (String.IsNullOrEmpty(value)) { return "\"\""; }

			// Making sure everything is escaped and the right amount of slashes
			// are present
			value = Regex.Replace(value, @"(\\*)""", @"\$1$0");
			// Quotes an argument containing whitespace and doubles its trailing backslashes so
			// they can't escape the closing quote, e.g. a b\ becomes "a b\\".
			value = Regex.Replace(value, @"^(.*\s.*?)(\\*)$", "\"$1$2$2\"");
			return value;
		}

		/// <summary>
		/// Parses a command line into an argument array.
		/// </summary>
		public static String[] Parse(this String value)
		{
			// Null or blank input gives no arguments rather than one empty argument.
			if (String.IsNullOrWhiteSpace(value)) { return EmptyArray; }

			value = value.Trim();

			// Splitting the command line using white space and quotes. This also
			// leaves empty strings and slashes preceding quotes
			var parts = Regex.Split(value, @"(\s+)|(\\*\"")");

			var parsedArgs = new List<String>(parts.Length);
			var builder = new StringBuilder();
			var isQuoting = false;

			foreach (var part in parts)
			{
				if (part.Length == 0) { continue; }

				if (part[part.Length - 1] == '\"')
				{
					// Odd length is 2n backslashes plus a quote: keep n backslashes and toggle
					// quoting. Even length is an escaped quote: \" keeps just the quote.
					if ((part.Length % 2) == 1)
					{
						builder.Append(part.Substring(0, part.Length / 2));
						isQuoting = !isQuoting;
					}
					else
					{
						builder.Append(part.Substring(part.Length / 2));
					}
				}
				else if (!isQuoting && Char.IsWhiteSpace(part[0]))
				{
					// Whitespace outside quotes ends the current argument.
					parsedArgs.Add(builder.ToString());
					builder.Clear();
				}
				else
				{
					builder.Append(part);
				}
			}

			// The last argument is always added, so "" parses to a single empty string.
			parsedArgs.Add(builder.ToString());

			return parsedArgs.ToArray();
		}
	}
}
