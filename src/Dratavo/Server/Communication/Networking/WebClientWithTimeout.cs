/*
 * Extends WebClient so every request it creates gets the configured timeout, has write buffering
 * turned off and carries the user agent when one is set.
 */
using System;
using System.Net;

namespace Dratavo.Server.Communication.Networking
{
	public class WebClientWithTimeout : WebClient
	{
		private string _userAgent;
		private int _timeout = 10000;

		public int Timeout
		{
			get { return this._timeout; }
			set { this._timeout = value; }
		}

		public string UserAgent
		{
			get { return this._userAgent; }
			set { this._userAgent = value; }
		}

		public WebClientWithTimeout(TimeSpan timeout, string userAgent)
		{
			Timeout = (int)timeout.TotalMilliseconds;
			UserAgent = userAgent;
		}

		/// <summary>
		/// The timeout is given in seconds and converted: 30 becomes 30000 ms.
		/// </summary>
		public WebClientWithTimeout(int timeoutInSeconds, string useragent)
			: this(TimeSpan.FromSeconds(timeoutInSeconds), useragent)
		{
		}

		protected override WebRequest GetWebRequest(Uri address)
		{
			var request = base.GetWebRequest(address) as HttpWebRequest;
			request.Timeout = Timeout;
			// With buffering off, upload data is sent as it is written rather than held in memory
			// first.
			request.AllowWriteStreamBuffering = false;

			if (UserAgent != null)
			{
				request.UserAgent = UserAgent;
			}

			return request;
		}
	}
}
