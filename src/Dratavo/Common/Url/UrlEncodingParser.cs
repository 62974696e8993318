/*
 * Name-value collection that reads a query string or full URL into decoded pairs and writes them
 * back as an escaped query, reattached to the stored URL when one was parsed. Keys compare without
 * regard to case, as in a default NameValueCollection, and repeated keys keep every value.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Generic;

namespace Dratavo.Common.Url
{
	public class UrlEncodingParser : NameValueCollection
    {
		string Url { get; set; }

		public UrlEncodingParser(string queryStringOrUrl = null) : base()
		{
			Url = string.Empty;
			if (!string.IsNullOrEmpty(queryStringOrUrl))
			{
				Parse(queryStringOrUrl);
			}
		}

		public void SetValues(string key, IEnumerable<string> values)
		{
			Remove(key);
			foreach (string value in values)
			{
				Add(key, value);
			}
		}

		public NameValueCollection Parse(string query)
		{
			// The url might otherwise have a trailing or leading query string
			if (Uri.IsWellFormedUriString(query, UriKind.Absolute))
			{
				Url = query;
			}

			if (string.IsNullOrEmpty(query))
			{
				Clear();
			}
			else
			{
				int questionMarkIndex = query.IndexOf('?');
				if (questionMarkIndex > -1)
				{
					if (query.Length >= questionMarkIndex + 1)
					{
						query = query.Substring(questionMarkIndex + 1);
					}
				}

				string[] pairs = query.Split('&');
				foreach (string pair in pairs)
				{
					int equalSignIndex = pair.IndexOf('=');
					if (equalSignIndex > 0)
					{
						Add(Uri.UnescapeDataString(pair.Substring(0, equalSignIndex)), Uri.UnescapeDataString(pair.Substring(equalSignIndex + 1)));
					}
				}
			}

			return this;
		}

        public override string ToString()
        {
			string queryString = string.Empty;

			foreach (string key in Keys)
			{
				string[] values = GetValues(key);

				if (values == null)
				{
					continue;
				}

				foreach (string value in values)
				{
					queryString += Uri.EscapeDataString(key) + '=' + Uri.EscapeDataString(value) + '&';
				}
			}
			queryString = queryString.Trim('&');

			if (!string.IsNullOrEmpty(Url))
			{
				if (Url.Contains("?"))
				{
					queryString = Url.Substring(0, Url.IndexOf('?') + 1) + queryString;
				}
				else
				{
					queryString = Url + "?" + queryString;
				}
			}

			return queryString;
        }
    }
}
