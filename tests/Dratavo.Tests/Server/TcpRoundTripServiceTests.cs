/*
 * Exercises TcpRoundTripService.SendFramedRoundTrip against a loopback TcpListener on a port the
 * system assigns. The first test scripts a server that reads the request, answers with a
 * length-prefixed frame, echoes the follow-up, and then waits for one more read before closing.
 * The second points the service first at a listener that never reads or replies, then at a port
 * with nothing listening, and checks the cancellation reason of each.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Dratavo.Server.Communication.Networking;
using Xunit;

namespace Dratavo.Tests.Server
{
    public class TcpRoundTripServiceTests
    {
        [Fact]
        public async Task ReturnsTheFramedReplyAndTimesTheFollowUp()
        {
            // Port 0 makes the system pick a free port, which is read back from LocalEndpoint for
            // the client.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var server = Task.Run(async () =>
            {
                using (var client = await listener.AcceptTcpClientAsync())
                {
                    var stream = client.GetStream();
                    var buffer = new byte[16];
                    await stream.ReadAsync(buffer, 0, buffer.Length);
                    // A VarInt length of 3, then 3 bytes.
                    await stream.WriteAsync(new byte[] { 3, 10, 11, 12 }, 0, 4);
                    // Whatever follow-up bytes arrive are written back unchanged, so the client
                    // can time the follow-up round trip.
                    var read = await stream.ReadAsync(buffer, 0, buffer.Length);
                    await stream.WriteAsync(buffer, 0, read);
                    // This last read keeps the connection open until the client sends more or
                    // closes.
                    await stream.ReadAsync(buffer, 0, 1);
                }
            });

            // The handshake is { 1, 0 }, the follow-up is { 9 }, and the timeout is 5000 ms.
            var result = await new TcpRoundTripService().SendFramedRoundTrip("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, new byte[] { 1, 0 }, new byte[] { 9 }, 5000);
            listener.Stop();

            Assert.Equal(new byte[] { 3, 10, 11, 12 }, result.ResponseBytes);
            // The handshake time of a loopback reply, without the wait before the follow-up.
            Assert.InRange(result.ElapsedMs.Value, 0, 99);
            Assert.NotNull(result.FollowUpRoundTripMs);
            Assert.Null(result.CancellationReason);
        }

        [Fact]
        public async Task ASilentServerTimesOutAndAClosedPortIsANetworkError()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var service = new TcpRoundTripService();

            // The listener queues the connection in its backlog but nothing accepts, reads or
            // replies, so the 300 ms timeout elapses.
            var silent = await service.SendFramedRoundTrip("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, new byte[] { 1 }, new byte[] { 1 }, 300);
            listener.Stop();
            // FreePort returns a port that was just released, so with nothing listening the
            // connection is refused.
            var closed = await service.SendFramedRoundTrip("127.0.0.1", WebServiceClientTests.FreePort(), new byte[] { 1 }, new byte[] { 1 }, 2000);

            Assert.Equal("timeout", silent.CancellationReason);
            Assert.Null(silent.ResponseBytes);
            Assert.Equal("network_error", closed.CancellationReason);
        }
    }
}
