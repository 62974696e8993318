/*
 * Performs a timed TCP probe: it connects, writes a request, reads one length-prefixed reply
 * frame, then times a second write-and-read. One cancellation token built from the timeout bounds
 * the connect, the writes and the reads, and when it fires the socket is closed so that pending
 * reads fail. Expected network failures are turned into a result with a "timeout" or
 * "network_error" reason instead of being thrown. Frames start with a little-endian base-128
 * VarInt length, which ReadVarIntAsync decodes byte by byte.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Server.Communication.Networking
{
	// Low-level TCP helpers for the handshake probe and its first-packet read.
	public class TcpRoundTripService : ITcpRoundTripService
	{
		// Hard cap on a single inbound frame. Prevents a hostile or broken endpoint
		// from pinning memory by claiming a huge VarInt length.
		private const int MaxResponseBytes = 2 * 1024 * 1024; // 2 MiB

		/// <summary>
		/// The handshake time covers the connect, the request write and the full first-frame read,
		/// because the stopwatch starts before connecting.
		/// </summary>
		public async Task<TcpRoundTripResult> SendFramedRoundTrip(string host, int port, byte[] requestBytes, byte[] followUpBytes, int timeoutMs)
		{
			using var cts = new CancellationTokenSource(timeoutMs);
			using var client = new TcpClient();

			// Use to determine ping (start with handshake timing)
			var sw = Stopwatch.StartNew();
			try
			{
				await ConnectAsync(client, host, port, cts.Token);
				// Cancelling closes the client, which aborts any read or write still in progress;
				// the resulting exceptions end up in the catch below.
				using var _ = cts.Token.Register(() => client.Close());
				var stream = client.GetStream();
				stream.ReadTimeout = timeoutMs;
				stream.WriteTimeout = timeoutMs;

				await stream.WriteAsync(requestBytes, 0, requestBytes.Length, cts.Token);

				var firstResponse = await ReadFramedPacketAsync(stream, cts.Token);

				// If status request failed, return null and stop measuring
				if (firstResponse == null)
				{
					sw.Stop();
					// A malformed or truncated frame gives an all-null result with no reason,
					// which tells it apart from the network failures handled below.
					return new TcpRoundTripResult(null, firstResponse, null, null);
				}

				// Stop measuring handshake response time
				sw.Stop();

				// Waiting for player count and stuff
				await Task.Delay(100);

				// Measure ping responsetime
				int? followUpRoundTripMs = await MeasureFollowUpRoundTripAsync(stream, followUpBytes, cts.Token);

				// Return handshake response, ping response and times in ms
				return new TcpRoundTripResult((int)sw.ElapsedMilliseconds, firstResponse, followUpRoundTripMs, null);
			}
			catch (Exception ex)
			{
				// Other exceptions, such as the FormatException thrown for an oversized VarInt,
				// propagate. EndOfStreamException derives from IOException, so a stream that
				// closes early is treated as a network failure here.
				if (!TcpRoundTripService.IsExpectedNetworkFailure(ex))
				{
					throw;
				}

				// Example: a refused connection raises SocketException while the token is still
				// live, which gives "network_error"; a connect that outlasts timeoutMs raises
				// TimeoutException, which gives "timeout".
				var cancellationReason = cts.Token.IsCancellationRequested || ex is TimeoutException || ex is OperationCanceledException
					? "timeout"
					: "network_error";
				return new TcpRoundTripResult(null, null, null, cancellationReason);
			}
		}

		private static bool IsExpectedNetworkFailure(Exception ex)
		{
			return ex is SocketException
				|| ex is IOException
				|| ex is TimeoutException
				|| ex is OperationCanceledException
				|| ex is ObjectDisposedException;
		}

		/// <summary>
		/// Returns the length prefix bytes followed by the payload, or null if the declared length
		/// is out of range or the peer closes early.
		/// </summary>
		private static async Task<byte[]> ReadFramedPacketAsync(NetworkStream stream, CancellationToken cancellationToken)
		{
			var lengthPrefix = new List<byte>(5);
			var length = await ReadVarIntAsync(stream, cancellationToken, lengthPrefix);
			// Five VarInt bytes can set the sign bit, so negative lengths are rejected along with
			// zero and anything over the cap.
			if (length <= 0 || length > MaxResponseBytes)
			{
				return null;
			}

			// Example: the prefix byte 0x05 declares 5 payload bytes, so the frame is 6 bytes with
			// the prefix at index 0.
			var frame = new byte[lengthPrefix.Count + length];
			lengthPrefix.CopyTo(frame, 0);

			var offset = lengthPrefix.Count;
			var end = offset + length;
			// ReadAsync may return fewer bytes than asked for, so reading loops until the frame is
			// full; a read of 0 means the peer closed.
			while (offset < end)
			{
				var read = await stream.ReadAsync(frame, offset, end - offset, cancellationToken);
				if (read <= 0)
				{
					return null;
				}
				offset += read;
			}

			return frame;
		}

		/// <summary>
		/// Each byte gives its low 7 bits, least significant group first, and its top bit signals
		/// that another byte follows. Example: 0xAC then 0x02 gives 44 + (2 &lt;&lt; 7) = 300.
		/// </summary>
		private static async Task<int> ReadVarIntAsync(NetworkStream stream, CancellationToken cancellationToken, List<byte> consumed = null)
		{
			byte read = 0;
			var numRead = 0;
			var single = new byte[1];
			var result = 0;

			do
			{
				var got = await stream.ReadAsync(single, 0, 1, cancellationToken);
				if (got <= 0)
				{
					throw new EndOfStreamException("Unexpected end of stream while reading VarInt.");
				}

				read = single[0];
				consumed?.Add(read);
				var value = read & 0x7F;
				result |= value << (7 * numRead);

				numRead++;
				// The check runs after the increment, so five bytes are accepted and the exception
				// is thrown on reading a sixth.
				if (numRead > 5)
				{
					throw new FormatException("VarInt is too big.");
				}
			}
			while ((read & 0x80) != 0);

			return result;
		}

		/// <summary>
		/// Times one write and one read of up to 16 bytes; any non-empty reply counts, and its
		/// contents are ignored.
		/// </summary>
		private static async Task<int?> MeasureFollowUpRoundTripAsync(NetworkStream stream, byte[] followUpBytes, CancellationToken cancellationToken)
		{
			try
			{
				var sw = Stopwatch.StartNew();
				await stream.WriteAsync(followUpBytes, 0, followUpBytes.Length, cancellationToken);
				var buffer = new byte[16];
				var read = await stream.ReadAsync(buffer, 0, buffer.Length, cancellationToken);
				sw.Stop();

				return read > 0 ? (int?)sw.ElapsedMilliseconds : null;
			}
			catch (Exception)
			{
				// Keep the already-successful status result even if the optional follow-up probe fails.
				return null;
			}
		}

		/// <summary>
		/// This ConnectAsync overload takes no token, so it races a delay that only ends when the
		/// token is cancelled.
		/// </summary>
		private static async Task ConnectAsync(TcpClient client, string host, int port, CancellationToken cancellationToken)
		{
			var connectTask = client.ConnectAsync(host, port);
			var completed = await Task.WhenAny(connectTask, Task.Delay(Timeout.Infinite, cancellationToken));
			if (completed != connectTask)
			{
				// The abandoned connect task may still fault later; the continuation reads its
				// exception so that it does not go unobserved.
				_ = connectTask.ContinueWith(
					static t => t.Exception,
					TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.NotOnRanToCompletion);
				throw new TimeoutException("Connect timed out.");
			}

			// Awaiting rethrows a failed connect, for example a SocketException.
			await connectTask;
		}
	}
}
