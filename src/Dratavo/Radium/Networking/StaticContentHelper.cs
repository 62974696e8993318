/*
 * Fetches static content by trying each host from ServiceConstants.OrderedHosts in turn and
 * returning the first result that succeeds. Each method builds its address the same way and opens
 * a fresh timed client for each attempt. A failure on one host sends the loop on to the next. Most
 * methods report the winning host through UpdatePreferredStaticHost, which can affect how hosts
 * are ordered for later calls. An exception is thrown only after every host has failed.
 */
using System;
using System.IO;
using System.Linq;
using Dratavo.Logging;

namespace Dratavo.Radium.Networking
{
	public static class StaticContentHelper
	{
		/// <summary>
		/// The downloaded text goes to processFunc, and an exception from processFunc counts as a
		/// host failure, so the next host is tried. A host is marked preferred only when both the
		/// download and the processing succeed.
		/// </summary>
		public static T DownloadObject<T>(string relativeUrl, int timeoutSeconds, Func<string, T> processFunc)
		{
			foreach (Uri host in ServiceConstants.OrderedHosts)
			{
				// The host and relativeUrl are joined as plain strings with no separator added, so
				// their slashes must already line up.
				string url = host + relativeUrl;

				try
				{
					string content;

					// A new client is created and disposed for each attempt, so every host gets
					// its own full timeout.
					using (WebClientWithTimeout webClient = new WebClientWithTimeout(timeoutSeconds))
					{
						content = webClient.DownloadString(url);
					}

					T obj = processFunc.Invoke(content);
					ServiceConstants.UpdatePreferredStaticHost(host);
					return obj;
				}
				catch (Exception ex)
				{
					// make note of the exception, but move on
					Logger.Error(ex);
					continue;
				}
			}

			// Reached when every host has failed, or when the host list is empty.
			throw new Exception("Failed to download and process object of type '" + typeof(T).Name + "' from: " + relativeUrl);
		}

		/// <summary>
		/// A null or empty payload is treated as a failure. The loop moves on to the next host
		/// without logging anything.
		/// </summary>
		public static byte[] DownloadData(string relativeUrl, int timeoutSeconds)
		{
			foreach (Uri host in ServiceConstants.OrderedHosts)
			{
				string url = host + relativeUrl;

				try
				{
					byte[] data = null;

					using (WebClientWithTimeout webClient = new WebClientWithTimeout(timeoutSeconds))
					{
						data = webClient.DownloadData(url);
					}

					if (data != null && data.Length > 0)
					{
						ServiceConstants.UpdatePreferredStaticHost(host);
						return data;
					}
				}
				catch (Exception ex)
				{
					// make note of the exception, but move on
					Logger.Error(ex);
				}
			}

			throw new Exception("Failed to download and data from: " + relativeUrl);
		}

		/// <summary>
		/// Every attempt writes to the same filePath, so a later host's download overwrites
		/// whatever an earlier attempt left there.
		/// </summary>
		public static void DownloadFile(string relativeUrl, int timeoutSeconds, string filePath)
		{
			foreach (Uri host in ServiceConstants.OrderedHosts)
			{
				string url = host + relativeUrl;

				try
				{
					using (WebClientWithTimeout webClient = new WebClientWithTimeout(timeoutSeconds))
					{
						webClient.DownloadFile(url, filePath);
					}

					if (File.Exists(filePath))
					{
						ServiceConstants.UpdatePreferredStaticHost(host);
						return;
					}
					else
					{
						// This is thrown inside the try so the shared catch logs it and the loop
						// continues.
						throw new Exception("Downloaded file '" + url + "' does not exist after download to: " + filePath);
					}
				}
				catch (Exception ex)
				{
					// make note of the exception, but move on
					Logger.Error(ex);
				}
			}

			throw new Exception("Failed to download and data from: " + relativeUrl);
		}

		/// <summary>
		/// Failures here are not logged. Only the last exception is kept and rethrown, and with no
		/// hosts at all the placeholder "Unknown exception" is thrown.
		/// </summary>
		public static T DownloadAndProcessFile<T>(string relativeUrl, int timeoutSeconds, string filePath, Func<string, T> processFile)
		{
			Exception ex = new Exception("Unknown exception");

			foreach (Uri host in ServiceConstants.OrderedHosts)
			{
				string url = host + relativeUrl;

				try
				{
					using (WebClientWithTimeout webClient = new WebClientWithTimeout(timeoutSeconds))
					{
						webClient.DownloadFile(url, filePath);
					}

					if (File.Exists(filePath))
					{
						// processFile receives the path rather than the contents. If it throws,
						// the next host's download replaces the file.
						T obj = processFile.Invoke(filePath);
						ServiceConstants.UpdatePreferredStaticHost(host);
						return obj;
					}
					else
					{
						throw new Exception("Downloaded file '" + url + "' does not exist after download to: " + filePath);
					}
				}
				catch (Exception e)
				{
					ex = e;
				}
			}

			throw ex;
		}

		/// <summary>
		/// The first successful response is returned. Unlike the other methods, this one does not
		/// update the preferred host.
		/// </summary>
		public static string DownloadString(string relativeUrl, int timeoutSeconds)
		{
			foreach (Uri host in ServiceConstants.OrderedHosts)
			{
				string url = host + relativeUrl;

				try
				{
					using (WebClientWithTimeout webClient = new WebClientWithTimeout(timeoutSeconds))
					{
						return webClient.DownloadString(url);
					}
				}
				catch (Exception ex)
				{
					// make note of the exception, but move on
					Logger.Error(ex);
				}
			}

			throw new Exception("Failed to download and process remote string from: " + relativeUrl);
		}
	}
}
