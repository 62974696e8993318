/*
 * Runs the agent executable as a separate process and talks to it over its WebSocket, as a client
 * would. StartAgent launches it with a port, a client id and an app data path, and FreePort picks
 * the ports. Each test checks one behaviour: answering calls after init and exiting on shutdown,
 * following its parent process, refusing a wrong API key, and failing on an unknown client id. The
 * temporary app data folder is deleted when xUnit disposes the test class.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebSocketSharp;
using Xunit;

namespace Dratavo.Tests.Host
{
    /// <summary>
    /// Starts the agent program as the UI does and drives it through its WebSocket.
    /// </summary>
    public class AgentHostTests : IDisposable
    {
        /// <summary>
        /// xUnit creates one instance per test, so each test gets a fresh folder and no agent data
        /// is shared between runs.
        /// </summary>
        private readonly string _appData = Path.Combine(Path.GetTempPath(), "agent-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // Errors are swallowed so that a folder that is still locked, or already gone, does
            // not fail the test.
            try { Directory.Delete(_appData, true); } catch { }
        }

        private static int FreePort()
        {
            // Binding to port 0 lets the system choose a free port; the listener is stopped right
            // away so the port can be handed to the agent or the stub.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private Process StartAgent(string args)
        {
            var exe = Path.Combine(Path.GetDirectoryName(typeof(AgentHostTests).Assembly.Location), "Dratavo.Agent.exe");
            // The agent runs under the same executable that hosts the tests, with the agent
            // assembly as the first argument.
            var info = new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName, "\"" + exe + "\" " + args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // MONO_IOMAP=all makes Mono ignore case and separator differences in file paths, which
            // matters for the agent's Windows-style paths.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(info);
        }

        [Fact]
        public void TheAgentAnswersItsCallsAndEndsOnShutdown()
        {
            // The stand-in's own catalogue, copied beside the tests.
            var catalogue = Path.Combine(Path.GetDirectoryName(typeof(AgentHostTests).Assembly.Location), "catalogue.json");
            var addonServicePort = FreePort();
            // The stub addon service serves the catalogue on its own port, and the init settings
            // below point cfCoreUrl and analyticsUrl at it.
            var addonService = new AddonService.AddonServiceStub(addonServicePort, catalogue);
            addonService.Start();
            var port = FreePort();
            try
            {
            using (var agent = StartAgent($"--port {port} --clientId Overwolf --appDataPath \"{_appData}\""))
            {
                var replies = new BlockingCollection<JObject>();
                using (var socket = new WebSocket($"ws://127.0.0.1:{port}/LandeZo"))
                {
                    socket.OnMessage += (s, e) => replies.Add(JObject.Parse(e.Data));
                    // The agent needs time to open its socket, so connecting is retried every 200
                    // ms for up to 60 seconds; the assertion below reports the final state.
                    var deadline = DateTime.UtcNow.AddSeconds(60);
                    while (true)
                    {
                        socket.Connect();
                        if (socket.ReadyState == WebSocketState.Open || DateTime.UtcNow > deadline) break;
                        System.Threading.Thread.Sleep(200);
                    }
                    Assert.Equal(WebSocketState.Open, socket.ReadyState);

                    // Sends a method message and waits for the callback with the same id, skipping
                    // any other message. Each wait lasts up to 60 seconds, and running out throws
                    // a TimeoutException named after the method.
                    JObject Call(string name, int id, string args)
                    {
                        socket.Send($"{{\"type\":\"method\",\"name\":\"{name}\",\"id\":{id},\"args\":{args}}}");
                        while (replies.TryTake(out var reply, TimeSpan.FromSeconds(60)))
                        {
                            if ((string)reply["type"] == "callback" && (int)reply["id"] == id) return reply;
                        }
                        throw new TimeoutException(name);
                    }

                    var state = Call("getAgentState", 1, "[]");
                    Assert.Equal("getAgentState", (string)state["name"]);
                    Assert.True((bool)state["result"]["success"]);
                    // Initializng is the state's spelling as the agent returns it before init.
                    Assert.Equal("Initializng", (string)state["result"]["data"]);

                    var url = "http://127.0.0.1:" + addonServicePort;
                    var settings = new JObject
                    {
                        ["global"] = new JObject
                        {
                            ["communicationSettings"] = new JObject { ["cfCoreUrl"] = url, ["legendaryKey"] = "", ["analyticsUrl"] = url },
                            ["appProperties"] = new JObject { ["appVersion"] = "1.0.0", ["userAgent"] = "agent-test" },
                            ["advanced"] = new JObject { ["logLevel"] = 2, ["fileScanJobsCount"] = 2 },
                            ["cache"] = new JObject { ["enableModsCache"] = true },
                            ["priority"] = new JObject(),
                            ["userInfo"] = new JObject(),
                            ["appDataPath"] = _appData
                        },
                        ["addons"] = new JObject { ["backupSpaceInBytes"] = 2097152, ["simultaneousDownloads"] = 2, ["updateFrequencyInSecs"] = 3600 },
                        ["games"] = new JArray()
                    };
                    // An init that fails at once leaves no failed start behind: each is tried, and a good one then succeeds.
                    var bad = new JArray(new JObject { ["global"] = new JObject { ["appDataPath"] = _appData } }).ToString(Newtonsoft.Json.Formatting.None);
                    // Sixty failing inits in a row must each be answered with success false; ids
                    // from 100 up keep them apart from the other calls.
                    for (var i = 0; i < 60; i++)
                        Assert.False((bool)Call("init", 100 + i, bad)["result"]["success"]);
                    var init = Call("init", 2, new JArray(settings).ToString(Newtonsoft.Json.Formatting.None));
                    Assert.True((bool)init["result"]["success"], (string)init["result"]["error"]);
                    // After a good init, the state moves from Initializng to Idle.
                    Assert.Equal("Idle", (string)Call("getAgentState", 4, "[]")["result"]["data"]);

                    // The file, zip and process calls, with their arguments in the adapter's order.
                    var file = JsonConvert.ToString(Path.Combine(_appData, "a.txt"));
                    var zip = JsonConvert.ToString(Path.Combine(_appData, "a.zip"));
                    Assert.True((bool)Call("writeFileBytes", 5, $"[{{\"filePath\":{file},\"base64\":\"aGVsbG8=\"}}]")["result"]["success"]);
                    // readFile must return, as text, the bytes that writeFileBytes stored from its
                    // base64 argument.
                    Assert.Equal("hello", (string)Call("readFile", 6, $"[{file}]")["result"]["data"]);
                    Assert.Equal("AAF4C61DDCC5E8A2DABEDE0F3B482CD9AEA9434D", (string)Call("getFileHash", 7, $"[{file},1]")["result"]["data"]);
                    Assert.True((bool)Call("createZip", 8, $"[{{\"zipFilePath\":{zip},\"entries\":[{{\"name\":\"a.txt\",\"sourcePath\":{file},\"archivePath\":\"\"}}]}}]")["result"]["success"]);
                    // A zip built from a.txt with an empty archive path lists the entry as a.txt
                    // at its root.
                    Assert.Equal("a.txt", (string)Call("getZipEntries", 9, $"[{{\"filePath\":{zip}}}]")["result"]["data"][0]["Path"]);
                    var echo = Call("runProcess", 10, "[{\"filePath\":\"echo\",\"arguments\":[\"hi\"],\"waitForExit\":true,\"readStdout\":true}]");
                    // runProcess runs echo with waitForExit and readStdout set; trimming drops the
                    // line ending from the captured output.
                    Assert.Equal("hi", ((string)echo["result"]["data"]["Stdout"]).Trim());
                    Assert.True((bool)Call("upsertProjectOperation", 11, "[{\"operationId\":\"op-1\",\"gameId\":1,\"status\":1,\"projectId\":5,\"projectType\":0,\"operationType\":1}]")["result"]["success"]);
                    Assert.Equal("op-1", (string)Call("getAllProjectOperations", 12, "[]")["result"]["data"][0]["OperationId"]);
                    Assert.Equal("Classic", (string)Call("minecraftGetLauncherTypes", 13, "[]")["result"]["data"][0]);

                    // shutdown is sent last; after the socket closes, the process must exit with
                    // code 0 within 60 seconds.
                    var shutdown = Call("shutdown", 3, "[]");
                    Assert.Equal("shutdown", (string)shutdown["name"]);
                }
                Assert.True(agent.WaitForExit(60000));
                Assert.Equal(0, agent.ExitCode);
            }
            }
            finally
            {
                // Stops the stub even when an assertion or a timeout ends the test early.
                addonService.Stop();
            }
        }

        [Fact]
        public void TheAgentLivesWhileItsParentDoesAndThenEndsCleanlyWithoutInit()
        {
            // A 60-second sleep process serves as the parent whose id is passed with --pid.
            using (var parent = Process.Start(new ProcessStartInfo("sleep", "60") { UseShellExecute = false }))
            using (var agent = StartAgent($"--port {FreePort()} --clientId Overwolf --appDataPath \"{_appData}\" --pid {parent.Id}"))
            {
                // The agent must still be running after 5 seconds while the parent lives, then
                // exit with code 0 within 30 seconds of the parent being killed, with no init ever
                // sent.
                Assert.False(agent.WaitForExit(5000));
                parent.Kill();
                Assert.True(agent.WaitForExit(30000));
                Assert.Equal(0, agent.ExitCode);
            }
        }

        [Fact]
        public void ACallWithAWrongApiKeyIsAnsweredWithItsError()
        {
            var port = FreePort();
            using (var agent = StartAgent($"--port {port} --clientId Overwolf --appDataPath \"{_appData}\" --api-key right"))
            using (var socket = new WebSocket($"ws://127.0.0.1:{port}/LandeZo"))
            {
                var replies = new BlockingCollection<JObject>();
                socket.OnMessage += (s, e) => replies.Add(JObject.Parse(e.Data));
                // Up to 300 tries, 200 ms apart, give the agent about 60 seconds to open its
                // socket.
                for (var tries = 0; socket.ReadyState != WebSocketState.Open && tries < 300; tries++)
                {
                    System.Threading.Thread.Sleep(200);
                    socket.Connect();
                }
                socket.Send("{\"type\":\"method\",\"name\":\"getAgentState\",\"id\":5,\"apiKey\":\"wrong\",\"args\":[]}");

                // The call carries apiKey wrong while the agent expects right, yet it must still
                // get a reply with its id, marked unsuccessful.
                Assert.True(replies.TryTake(out var reply, TimeSpan.FromSeconds(30)));
                Assert.Equal(5, (int)reply["id"]);
                Assert.False((bool)reply["result"]["success"]);
                agent.Kill();
            }
        }

        [Fact]
        public void AnUnknownClientIdEndsTheAgentWithItsError()
        {
            using (var agent = StartAgent($"--port {FreePort()} --clientId Nobody --appDataPath \"{_appData}\""))
            {
                // Standard output is read to its end before waiting, so a full output pipe cannot
                // keep the agent from exiting.
                var output = agent.StandardOutput.ReadToEnd();
                Assert.True(agent.WaitForExit(30000));
                Assert.Equal(1, agent.ExitCode);
                Assert.Contains("Unknown client identifier Nobody", output);
            }
        }
    }
}
