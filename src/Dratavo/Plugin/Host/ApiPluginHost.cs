/*
 * Runs the agent process. Start parses the arguments, sets up the data and log paths, optionally
 * watches a parent process, and starts a loopback web socket server with an adapter. It then
 * blocks until the parent exits or a shutdown is signalled. Two manual reset events carry that
 * stop signal: the process monitor sets _processExit through OnProcessExit, and _shutdown is
 * handed to the adapter. Start's finally block runs ShutDownAsync after each start attempt,
 * including attempts that failed.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Logging;
using Dratavo.Plugin.Host.Communication;
using Dratavo.Plugin.Host.Utils;
using Dratavo.Plugin.Service;
using Dratavo.Plugin.Service.Utils;
using Dratavo.Plugin.Utilities;
using Dratavo.Radium;

namespace Dratavo.Plugin.Host
{
    public class ApiPluginHost : ProcessMonitor.Delegate
    {
        #region Defaults

        private DratavoPluginWebSocketServer _server;
        private ApiHostAdapter _apiAdapter;

        /// <summary>
        /// Set by SignalExit when the watched parent process is gone, and waited on as index 0 in
        /// WaitForExit.
        /// </summary>
        private readonly ManualResetEvent _processExit = new ManualResetEvent(false);
        /// <summary>
        /// Passed to the adapter. Once set, it releases WaitForExit at index 1 and tells
        /// ShutDownAsync that the adapter is already shut down.
        /// </summary>
        private readonly ManualResetEvent _shutdown = new ManualResetEvent(false);
        private readonly CancellationTokenSource _processWatchDogCancelation = new CancellationTokenSource();

        public EventHandler PluginStopped;

        private readonly UnhandledExceptionLogger _unhandledExceptionLogger = new UnhandledExceptionLogger();

        #endregion // Defaults

        #region Public Methods

        public ApiPluginHost()
        {
        }

        /// <summary>
        /// Start calls this before its first Logger call, so its logs go under the chosen path. A
        /// null appDataPath gives SystemDataPath/clientID/agent, otherwise appDataPath/agent, with
        /// logs in a logs subfolder. An unknown client id throws, and Start's catch turns that into
        /// a false result.
        /// </summary>
        private void Init(string appDataPath, string clientID)
        {
            if (!ClientIdentifiers.Has(clientID))
            {
                throw new InvalidOperationException("Unknown client identifier " + clientID);
            }
            var dataPath = (appDataPath != null)
                ? Path.Combine(appDataPath, "agent")
                : Path.Combine(RadiumApp.SystemDataPath, clientID, "agent");
            var logPath = Path.Combine(dataPath,"logs");

            RadiumLogProvider.SetupLogging(logPath);

            _unhandledExceptionLogger.Start();

            RadiumApp.DataPath = dataPath;
            Console.WriteLine("Agent Data path is "+dataPath);
            Console.WriteLine("Agent Log path is "+logPath);
        }
        /// <summary>
        /// Returns true only after the server started and WaitForExit was released. Returns false
        /// when no port in the range could be bound or when any step throws.
        /// </summary>
        public async Task<bool> Start(string[] args)
        {
            try
            {
                var options = Dratavo.Agent.Service.CommandLineOptions.Create(args);

                Init(options.ApplicationDataPath, options.ClientID);

                Logger.Info($"Running Mods Agent with client: {options.ClientID}, data path: {options.ApplicationDataPath}, process id: {options.ProcessId}, port: {options.Port}, to-port: {options.PortRange}");

                if (options.ProcessId != null)
                {
                    Logger.Info($"start monitor process: {options.ProcessId.Value}");
                    ProcessMonitor.StartMonitorTask(options.ProcessId.Value, this, _processWatchDogCancelation.Token);
                }

                _server = new DratavoPluginWebSocketServer();
                _server.OnDisconnected += OnDisconnected;

                _apiAdapter = new ApiHostAdapter(_server, options.ResolveApiKey(Console.In),_shutdown);

                var serverStarted = false;
                // Without a port the range starts at 12345, and without a to-port it holds only
                // the start port. Example: port 5000 and to-port 5002 try 5000, 5001 and 5002,
                // stopping at the first that starts. A to-port below the port tries none.
                var startRange = options.Port ?? 12345;
                var endRange = options.PortRange ?? startRange;
                for (var port = startRange; port <= endRange && !serverStarted; port++)
                {
                    try
                    {
                        _server.Start(port, _apiAdapter);
                        Logger.Info($"Mods Agent server started on port {port}");
                        serverStarted = true;
                    }
                    catch (Exception serverException)
                    {
                        // A failed bind is logged and the loop moves on to the next port instead
                        // of aborting.
                        Logger.Error(serverException, $"Failed to start mods agent server on port {port}");
                    }
                }

                if (!serverStarted)
                {
                    Logger.Error("Failed to start the Mods Agent server. Process will shutdown");
                    return false;
                }

                // Blocks the calling thread until one of the two events is set; the finally block
                // then shuts everything down.
                WaitForExit();
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine("An error occurred during LandeZo Agent startup. "+e.Message);
                Logger.Error(e, "An error occurred during LandeZo Agent startup");
            }
            finally
            {
                await ShutDownAsync();
            }
            return false;
        }
        /// <summary>
        /// The null checks let this run after a startup that failed before the server or adapter
        /// existed.
        /// </summary>
        public async Task ShutDownAsync()
        {
            _server?.Close();

            // A shutdown command has already shut the adapter down (its container is disposed).
            if (_apiAdapter != null && !_shutdown.WaitOne(0))
            {
                await _apiAdapter.ShutdownAsync();
            }
            
            _unhandledExceptionLogger.Stop();
        }
        #endregion

        #region ProcessMonitor.Delegate

        /// <summary>
        /// Runs on the monitor's background task, so it only signals and leaves shutdown to the
        /// thread blocked in WaitForExit.
        /// </summary>
        public void OnProcessExit()
        {
            Logger.Warn("Parent process is no longer active. Mods Agent will shutdown.");
            SignalExit();
        }

        #endregion

        #region Private Methods

        private void WaitForExit()
        {
            try
            {
                // The array order fixes the returned index: 0 for the parent-exit event, 1 for the
                // shutdown event.
                switch (WaitHandle.WaitAny(new WaitHandle[] { _processExit, _shutdown }))
                {
                    case 0:
                        Logger.Warn("Parent process exit. Shutting down...");
                        break;

                    case 1:
                        Logger.Info("Received a shutdown command. Shutting down...");
                        break;
                }
            }
            catch
            {
                // Something wrong happened, we won't be aborting anything here.
            }
        }

        private void OnDisconnected(object sender, EventArgs e)
        {
            Logger.Warn("Client disconnected from server");
        }

        /// <summary>
        /// Cancels the watchdog token, then sets the parent-exit event that WaitForExit waits on.
        /// </summary>
        private void SignalExit()
        {
            _processWatchDogCancelation?.Cancel();
            _processExit?.Set();
        }

        #endregion
    }
}
