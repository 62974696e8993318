/*
 * Starts the host's WebSocket server on a free loopback port, with a handler that echoes each
 * message back to the sender's session. A client connects and sends one JSON text. The test checks
 * the echoed reply, the message type, and that the session id is a GUID, then that closing the
 * client raises OnDisconnected.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Dratavo.Plugin.Host.Communication;
using Newtonsoft.Json.Linq;
using WebSocketSharp;
using Xunit;

namespace Dratavo.Tests.Host
{
    /// <summary>
    /// The host's WebSocket channel: a client's text reaches the message handler with its session
    /// id, an answer sent to that session reaches the client, and the last client leaving is told.
    /// </summary>
    public class WebSocketServerTests
    {
        private class EchoHandler : IMessageHandler
        {
            /// <summary>
            /// Assigned before Start, because OnMessage uses it to reply.
            /// </summary>
            public DratavoPluginWebSocketServer Server;
            public readonly BlockingCollection<string> Sessions = new BlockingCollection<string>();

            public void OnMessage(string clientSessionId, string message, MessageType messageType)
            {
                Sessions.Add(clientSessionId);
                // Waits for the send to complete before the handler returns.
                Server.SendAsync(clientSessionId, new JObject { ["echo"] = JObject.Parse(message), ["type"] = messageType.ToString() }).Wait();
            }
        }

        [Fact]
        public void AClientsMessageIsAnsweredOnItsSessionAndItsLeavingIsTold()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // The listener is only used to find a free port and is stopped before the server binds
            // to it.
            listener.Stop();

            var server = new DratavoPluginWebSocketServer();
            var handler = new EchoHandler { Server = server };
            var disconnected = new ManualResetEventSlim();
            server.OnDisconnected += (s, e) => disconnected.Set();
            server.Start(port, handler);
            try
            {
                var replies = new BlockingCollection<string>();
                using (var client = new WebSocket($"ws://127.0.0.1:{port}/LandeZo"))
                {
                    client.OnMessage += (s, e) => replies.Add(e.Data);
                    client.Connect();
                    client.Send("{\"id\":7}");

                    Assert.True(replies.TryTake(out var reply, TimeSpan.FromSeconds(10)));
                    var answer = JObject.Parse(reply);
                    Assert.Equal(7, (int)answer["echo"]["id"]);
                    Assert.Equal("Text", (string)answer["type"]);
                    Assert.True(handler.Sessions.TryTake(out var session, TimeSpan.FromSeconds(1)));
                    Assert.True(Guid.TryParse(session, out _));
                }

                // Leaving the using block closes the client, which must raise OnDisconnected
                // within 10 seconds.
                Assert.True(disconnected.Wait(TimeSpan.FromSeconds(10)));
            }
            finally
            {
                // Closes the server even when an assertion fails.
                server.Close();
            }
        }
    }
}
