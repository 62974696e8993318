/*
 * Splits chat text into plain runs and brace-delimited tokens, escapes or restores braces, and
 * passes segments to a processor manager created with each parser. SplitIntoSections keeps asking
 * GetTokenInfo for the first token in what remains, so its output alternates text before a token
 * with the whole token, including nested matching pairs.
 */
namespace Dratavo.Radium.Chat.Parsing
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text.RegularExpressions;

	public abstract class BaseChatMessageParser<T>
		where T : IChatProcessorResult
	{
		#region Data members

		protected ChatProcessorManager<T> ProcessorManager;




		/// <summary>
		/// Matches a scheme of three to five word characters, then "://" and non-space characters
		/// ending at a word boundary.
		/// </summary>
		protected readonly Regex UrlRegex
			= new Regex(@"\b\w{3,5}://[^\s]+\b", RegexOptions.Multiline | RegexOptions.Compiled);
		#endregion

		#region Constructors

		protected BaseChatMessageParser()
		{
			ProcessorManager =
				new ChatProcessorManager<T>();
		}

		#endregion

		#region Implementation

		protected string ProcessUrl(string data)
		{
			return UrlRegex.Replace(data, "$0");
		}

		/// <summary>
		/// Returns false when there is no opening brace, no closing brace after it, or an opening
		/// tag whose matching closing tag never comes.
		/// </summary>
		protected bool GetTokenInfo(string value, out string token, out int startIndex, out int endIndex)
		{
			token = null;
			endIndex = -1;
			startIndex = value.IndexOf("{");
			
			if (startIndex < 0) { return false; }

			int closeIndex = value.IndexOf("}", startIndex);
			
			if (closeIndex < 0) { return false; }

			int tokenLength = closeIndex - startIndex + 1;
			
			if (tokenLength <= 0) { return false; }

			token = value.Substring(startIndex, tokenLength);

			// A token ending in "/}", such as "{br/}", closes itself, so the section ends right
			// after it.
			if (token.EndsWith("/}")) {
				endIndex = startIndex + token.Length;

				return true;
			}

			string closeToken = token.Insert(1, "/");
			int depth = 0;
			int openNextIndex = -1;
			int closeNextIndex = -1;

			int index = 0;
			
			// Counts repeats of the opening token against "{/name}" closings; for "a{b}x{/b}c",
			// depth goes to 1 and back to 0, and endIndex becomes 9, giving "{b}x{/b}".
			do {
				openNextIndex = value.IndexOf(token, index);
				closeNextIndex = value.IndexOf(closeToken, index);

				if (openNextIndex >= 0 && openNextIndex < closeNextIndex) {
					depth++;
					index = openNextIndex + token.Length;
				} else if (closeNextIndex >= 0 && depth > 0) {
					depth--;
					index = closeNextIndex + closeToken.Length;
				} else {
					return false;
				}
			} while (depth > 0);

			endIndex = index;
			return true;
		}

		public string SanitizeString(string value, bool reverse, IChatMessageContainer parent)
		{
			if (!parent.Sanitize) {
				return value;
			}

			string sanitizedString = value;

			// Forward mode swaps each brace for a fixed replacement string, and reverse mode swaps
			// those strings back, so the two calls undo each other.
			if (!reverse) {
				sanitizedString = sanitizedString.Replace("{", "&#” 7b 3b");
				sanitizedString = sanitizedString.Replace("}", "&#” 7d 3b");
			} else {
				sanitizedString = sanitizedString.Replace("&#” 7b 3b", "{");
				sanitizedString = sanitizedString.Replace("&#” 7d 3b", "}");
			}

			return sanitizedString;
		}

		protected IEnumerable<T> ProcessChatSegment(string word)
		{
			return ProcessorManager.Process(word);
		}

		protected string[] SplitIntoSections(string value)
		{
			var list = new List<string>();

			while (!string.IsNullOrEmpty(value)) {
				string token;
				int startIndex;
				int endIndex;

				if (GetTokenInfo(value, out token, out startIndex, out endIndex)) {
					if (startIndex > 0) {
						list.Add(value.Substring(0, startIndex));
					}

					list.Add(value.Substring(startIndex, endIndex - startIndex));
					value = value.Substring(endIndex);
				} else {
					list.Add(value);
					value = null;
				}
			}

			return list.ToArray();
		}

		#endregion
	}
}
