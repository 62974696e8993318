/*
 * Runs the agent process: it parses the command line, sets up the data and log folders, and starts
 * the loopback WebSocket server on the first free port in the requested range. It then blocks
 * until the parent process exits or the shutdown event is set. The shutdown event is handed to
 * ApiHostAdapter, which passes it on to ApiMethodInvoker. Parent exit arrives through
 * ProcessMonitor calling OnProcessExit. Start ends in ShutDownAsync on every path, which closes
 * the server, shuts down the API and detaches the exception logging started in Init.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommandLine;
using CommandLine.Text;
using Dratavo.Agent.Service.Communication;
using Dratavo.Agent.Service.Utils;
using Dratavo.Common.Network;
using Dratavo.Logging;
using Dratavo.Plugin.Utilities;
using Dratavo.Radium;

namespace Dratavo.Agent.Service {
    public class ApiPluginHost: ProcessMonitor.Delegate {
        /// <summary>
        /// Both events feed WaitForExit: _processExit is index 0 in its WaitAny array and _shutdown
        /// is index 1.
        /// </summary>
        private ManualResetEvent _processExit = new ManualResetEvent(false);
        private ManualResetEvent _shutdown = new ManualResetEvent(false);
        private CancellationTokenSource _processWatchDogCancelation = new CancellationTokenSource();
        private UnhandledExceptionLogger _unhandledExceptionLogger = new UnhandledExceptionLogger();
        private DratavoPluginWebSocketServer _server;
        private ApiHostAdapter _apiAdapter;

        public EventHandler PluginStopped;

        void Init(string appDataPath, string clientID) {
            // This check runs before SetupLogging, so an unknown id such as "ixnevia" fails before
            // any log path is configured.
            if (!ClientIdentifiers.Has(clientID)) {
                throw new InvalidOperationException("Unknown client identifier " + clientID);
            }

            // Example: appDataPath "C:\data" gives "C:\data\agent" with logs in
            // "C:\data\agent\logs"; without it, the path is SystemDataPath/<clientID>/agent.
            var agentDataPath = appDataPath != null
                ? Path.Combine(appDataPath, "agent")
                : Path.Combine(RadiumApp.SystemDataPath, clientID, "agent");
            var logPath = Path.Combine(agentDataPath, "logs");

            RadiumLogProvider.SetupLogging(logPath);
            _unhandledExceptionLogger.Start();
            RadiumApp.DataPath = agentDataPath;

            Console.WriteLine("Agent Data path is " + agentDataPath);
            Console.WriteLine("Agent Log path is " + logPath);
        }

        public async Task<bool> Start(string[] args) {
            try {
                var commandLineOptions = CommandLineOptions.Create(args);
                Init(commandLineOptions.ApplicationDataPath, commandLineOptions.ClientID);

                // With --api-key-stdin this takes one line from standard input.
                var apiKey = commandLineOptions.ResolveApiKey(Console.In);
                // The filter drops any argument starting with "--api-key" and the one after an
                // exact "--api-key", so the key stays out of the log:
                // ["--port","5000","--api-key","k","--clientId","Ixnevia"] logs
                // "--port,5000,--clientId,Ixnevia".
                Logger.Info("Running Mods Agent with args: " + string.Join(",", args.Where((arg, i) => !arg.StartsWith("--api-key") && (i == 0 || args[i - 1] != "--api-key"))));

                if (commandLineOptions.ProcessId != null) {
                    Logger.Info($"start monitor process: {commandLineOptions.ProcessId.Value}");
                    ProcessMonitor.StartMonitorTask(commandLineOptions.ProcessId.Value, this, _processWatchDogCancelation.Token);
                }

                _server = new DratavoPluginWebSocketServer(apiKey);
                _server.OnDisconnected += OnDisconnected;
                _apiAdapter = new ApiHostAdapter(_server, _shutdown);

                bool serverStarted = false;
                var port = commandLineOptions.Port ?? 12345;
                var portRangeEnd = commandLineOptions.PortRange ?? port;

                Logger.Info($"Starting the Mods Agent server. Ports {port}-{portRangeEnd}");

                // Ports are tried in order from port to portRangeEnd inclusive. With --port 5000
                // and no --to-port, only 5000 is tried. A start exception moves on to the next
                // port, as a busy port does.
                while (port <= portRangeEnd && !serverStarted) {
                    try {
                        if (!PortChecker.IsPortAvailable(port)) {
                            Logger.Warn($"Port {port} is not available. Trying next port...");
                            // continue still runs the finally block, so the port advances and the
                            // loop cannot spin on a busy port.
                            continue;
                        }

                        _server.Start(port, _apiAdapter);
                        Console.WriteLine($"Mods Agent server started on port {port}");
                        var timeSinceProcessStart = DateTime.Now - Process.GetCurrentProcess().StartTime;
                        Logger.Info($"Mods Agent server started on port {port}, {timeSinceProcessStart.TotalMilliseconds:0}ms after process start");
                        serverStarted = true;
                    }
                    catch (Exception ex) {
                        Logger.Error(ex, $"Failed to start mods agent server on port {port}");
                        Console.Error.WriteLine($"Failed to start the Mods Agent server on port {port}. {ex.Message}");
                    }
                    finally {
                        ++port;
                    }
                }

                if (!serverStarted) {
                    Logger.Error("Failed to start the Mods Agent server. Process will shutdown");
                    Console.Error.WriteLine("Failed to start the Mods Agent server on any port. Process will shutdown");
                    return false;
                }

                // Blocks this thread until one of the two exit events is set; Start returns true
                // only after that.
                WaitForExit();
                return true;
            }
            catch (Exception ex) {
                Console.Error.WriteLine("An error occurred during LandeZo Agent startup. " + ex.Message);
                Logger.Error(ex, "An error occurred during LandeZo Agent startup");
                return false;
            }
            finally {
                // Runs on every exit path, including option errors and the no-free-port case.
                await ShutDownAsync();
            }
        }

        public async Task ShutDownAsync() {
            // Tolerates a Start that failed before _server or _apiAdapter was created.
            _server?.Close();
            if (_apiAdapter != null) {
                await _apiAdapter.ShutdownAsync();
            }
            _unhandledExceptionLogger.Stop();
        }

        public void OnProcessExit() {
            Logger.Warn("Parent process is no longer active. Mods Agent will shutdown.");
            SignalExit();
        }

        void WaitForExit() {
            try {
                // WaitAny returns the index of the signalled handle; any exception is swallowed so
                // Start still goes on to shut down.
                var index = WaitHandle.WaitAny(new WaitHandle[] { _processExit, _shutdown });
                switch (index) {
                    case 0:
                        Logger.Warn("Parent process exit. Shutting down...");
                        break;
                    case 1:
                        Logger.Info("Received a shutdown command. Shutting down...");
                        break;
                    default:
                        break;
                }
            }
            catch {
            }
        }

        void OnDisconnected(object sender, EventArgs e) {
            Logger.Warn("Client disconnected from server");
        }

        void SignalExit() {
            // Called from the monitor task's thread; setting _processExit releases WaitForExit
            // with index 0.
            _processWatchDogCancelation?.Cancel();
            _processExit?.Set();
        }
    }
}
