/*
 * Two public methods send a file as an HTTP request body through one shared HttpClient. Upload
 * builds a POST whose FileContent streams the file in 80 KB chunks and writes progress percentages
 * to the operation context. Put sends a PUT without progress and blocks until the response
 * arrives. Any non-success status throws from EnsureSuccessStatusCode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Dratavo.Domain.IO;
using Dratavo.Domain.Operation;

namespace Dratavo.TechService.IO
{
	/// <summary>
	/// Sends a file's bytes to a URL: Upload posts it with the caller's headers and reports the
	/// sent share as the operation's progress; Put sends it with PUT and waits for the answer.
	/// </summary>
	public class FileUploadService : IFileUploadService
	{
		private const int kBufferSize = 81920;
		/// <summary>
		/// The client's own timeout is off, so only the tokens passed to SendAsync end a request:
		/// the operation's token for Upload and the timer-based token for Put.
		/// </summary>
		private readonly HttpClient _httpClient = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

		public async Task Upload(Uri url, string filePath, IOperationContext operationContext,
			Dictionary<string, string> customHeaders = null, int progressInterval = 1)
		{
			using (var request = new HttpRequestMessage(HttpMethod.Post, url))
			{
				// Math.Max keeps the interval at 1 or more, so the modulo in
				// SerializeToStreamAsync never divides by zero; for example, 0 or -5 becomes 1.
				request.Content = new FileContent(filePath, operationContext, Math.Max(1, progressInterval));
				foreach (var header in customHeaders ?? new Dictionary<string, string>())
				{
					// Content headers such as Content-Type are refused by the request's own header
					// collection, so they go onto the content's headers instead.
					if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value))
					{
						request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
					}
				}

				// With no context or no token, the upload cannot be cancelled.
				var cancellation = operationContext?.CancellationToken?.GetCancellationTokenObject() ?? CancellationToken.None;
				using (var response = await _httpClient.SendAsync(request, cancellation))
				{
					response.EnsureSuccessStatusCode();
				}
			}
		}

		public void Put(Uri url, string filePath, int timeoutMs)
		{
			// The timeout starts counting here and covers both sending the body and waiting for
			// the response.
			using (var cts = new CancellationTokenSource(timeoutMs))
			using (var request = new HttpRequestMessage(HttpMethod.Put, url) { Content = new FileContent(filePath, null, 1) })
			using (var response = _httpClient.SendAsync(request, cts.Token).GetAwaiter().GetResult())
			{
				response.EnsureSuccessStatusCode();
			}
		}

		/// <summary>
		/// The file as a request body, read in chunks; each whole step of progressInterval percent
		/// goes to the operation.
		/// </summary>
		private class FileContent : HttpContent
		{
			private readonly string _filePath;
			private readonly IOperationContext _operationContext;
			private readonly int _progressInterval;

			public FileContent(string filePath, IOperationContext operationContext, int progressInterval)
			{
				_filePath = filePath;
				_operationContext = operationContext;
				_progressInterval = progressInterval;
				Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
			}

			protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
			{
				using (var file = new FileStream(_filePath, FileMode.Open, FileAccess.Read, FileShare.Read, kBufferSize, true))
				{
					var buffer = new byte[kBufferSize];
					long sent = 0;
					// Starting at -1 lets the first qualifying percentage through, even 0.
					var lastReported = -1;
					int read;
					while ((read = await file.ReadAsync(buffer, 0, buffer.Length)) > 0)
					{
						await stream.WriteAsync(buffer, 0, read);
						sent += read;
						// Integer division rounds down; for example, 40,960 of 81,920 bytes gives
						// 50.
						var percent = file.Length == 0 ? 100 : (int)(sent * 100 / file.Length);
						// With an interval of 10, a reading of 37 is skipped and 40 is reported; a
						// jump from 38 to 52 reports neither 40 nor 50.
						if (_operationContext != null && percent != lastReported && percent % _progressInterval == 0)
						{
							lastReported = percent;
							_operationContext.Progress = percent;
						}
					}
				}
			}

			protected override bool TryComputeLength(out long length)
			{
				// Giving a known length lets the request carry a Content-Length header.
				length = new FileInfo(_filePath).Length;
				return true;
			}
		}
	}
}
