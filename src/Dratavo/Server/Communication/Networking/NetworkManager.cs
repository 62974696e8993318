/*
 * Tracks whether the machine can reach the internet and publishes changes of that state.
 * Initialize records the hosts to test, subscribes to the platform's network availability and
 * address events, and runs a first check. Until then, the status properties, CheckConnection and
 * PeriodicTasks throw. A check sets Disconnected when no network interface is up; otherwise it
 * tests all hosts in parallel and sets Connected if any host passes, or Reconnecting if none does.
 * Each status change raises NetworkStatusChanged, whose built-in handler logs it and publishes a
 * NetworkStatusChangedEvent on the event bus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;

using Dratavo.Domain.Events;
using Dratavo.Domain.Events.Mods;
using Dratavo.Logging;

namespace Dratavo.Server.Communication.Networking
{
    public class NetworkManager : INetworkManager
    {
        /// <summary>
        /// Milliseconds passed to Ping.Send.
        /// </summary>
        private const int kPingTimeout = 3000;

        /// <summary>
        /// Milliseconds to wait for the TCP connect in RemoteConnectionTest.
        /// </summary>
        private const int kRemoteConnectionTimeout = 3000;

        /// <summary>
        /// Holds host names only, because URLs given to Initialize are reduced to their host part.
        /// </summary>
        private readonly List<string> _hosts;
        /// <summary>
        /// Tests run for each host in this dictionary's enumeration order, and the first one that
        /// passes ends the run for that host.
        /// </summary>
        private readonly Dictionary<string, Func<string, bool>> _connectionTests;
        private bool _initialized;
        private readonly ILogger _logger;
        private readonly IEventBusService _eventBusService;

        /// <summary>
        /// The constructor subscribes OnNetworkStatusChanged, which forwards each change to the
        /// event bus.
        /// </summary>
        public EventHandler<NetworkStatusChangedEventArgs> NetworkStatusChanged;

        private NetworkStatusType _networkStatus;

        public NetworkStatusType NetworkStatus
        {
            get
            {
                VerifyInitialized();
                return _networkStatus;
            }
            set
            {
                // Setting the current value again raises nothing, so repeated checks with the same
                // outcome publish only one event. The comparison goes through the getter, so
                // setting the status before Initialize throws.
                if (value == NetworkStatus) return;
                _networkStatus = value;
                NetworkStatusChanged?.Invoke(this, new NetworkStatusChangedEventArgs(_networkStatus));
            }
        }

        public bool IsOnline
        {
            get
            {
                VerifyInitialized();
                return NetworkStatus == NetworkStatusType.Connected;
            }
        }

        public bool IsOffline
        {
            get
            {
                VerifyInitialized();
                return NetworkStatus != NetworkStatusType.Connected;
            }
        }

        /// <summary>
        /// Starts at construction time. CheckConnection calls from Initialize or from the change
        /// handlers do not update it; only PeriodicTasks does.
        /// </summary>
        private DateTime _lastConnectionCheck = DateTime.UtcNow;

        public NetworkManager(ILogger logger, IEventBusService eventBusService)
        {
            _hosts = new List<string>();
            _connectionTests = new Dictionary<string, Func<string, bool>>
            {
                { "DNS Test", DNSResolutionTest},
                { "Remote Connection Test", RemoteConnectionTest},
                { "Ping Test", PingTest}
            };
            NetworkStatusChanged += OnNetworkStatusChanged;

            this._logger = logger;
            this._eventBusService = eventBusService;
        }

        /// <summary>
        /// Runs once: later calls return at once and keep the first host list and the first event
        /// subscriptions.
        /// </summary>
        public void Initialize(IEnumerable<string> hosts)
        {
            if (_initialized)
                return;

            NetworkChange.NetworkAvailabilityChanged += OnNetworkAvailabilityChanged;
            NetworkChange.NetworkAddressChanged += OnNetworkAddressChanged;

            foreach (var host in hosts)
            {
                if (string.IsNullOrWhiteSpace(host))
                    continue;

                // The duplicate check compares the raw input string before any parsing.
                if (_hosts.Contains(host))
                    continue;

                // Strings that are not absolute URIs, such as a bare host name, are kept as given.
                // Absolute URIs contribute only their Host, dropping scheme, port and path.
                if (!Uri.IsWellFormedUriString(host, UriKind.Absolute))
                {
                    _hosts.Add(host);
                }
                else
                {
                    //parse host
                    try
                    {
                        // If constructing the Uri throws, the entry is skipped without logging.
                        var uri = new Uri(host);
                        _hosts.Add(uri.Host);
                    }
                    catch
                    {
                        // Ignored
                    }
                }

            }

            // Set before CheckConnection, because CheckConnection calls VerifyInitialized.
            _initialized = true;
            CheckConnection();
        }

        public void CheckConnection()
        {
            VerifyInitialized();
            // When no interface is up, the hosts are not tested at all.
            if (IsNetworkAvailable())
            {
                if (!TestConnection())
                {
                    _logger.Info("Network connected, but internet not available. Waiting for connection");
                    NetworkStatus = NetworkStatusType.Reconnecting;
                }
                else
                {
                    _logger.Info("Network connected and internet available");
                    NetworkStatus = NetworkStatusType.Connected;
                }
            }
            else
            {
                NetworkStatus = NetworkStatusType.Disconnected;
            }
        }

        public void PeriodicTasks()
        {
            VerifyInitialized();
            // For example, a call 3000 ms after the last check returns at once. At 5000 ms or
            // more, and only while not Connected, it checks again and restarts the interval.
            if (DateTime.UtcNow.Subtract(_lastConnectionCheck).TotalMilliseconds < 5000) return;
            if (IsOnline) return;
            _lastConnectionCheck = DateTime.UtcNow;
            CheckConnection();
        }

        private void OnNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            _logger.Info("Network availability has changed. Checking connection");

            // Both platform events lead to a full recheck of all hosts.
            CheckConnection();
        }

        private void OnNetworkAddressChanged(object sender, EventArgs e)
        {
            _logger.Info("Network address has changed. Checking connection");

            CheckConnection();
        }

        private void OnNetworkStatusChanged(object sender, NetworkStatusChangedEventArgs e)
        {
            var status = e.Status;
            _logger.Info($"Network status changed: {status}");

            // The bus event carries only whether the status is Connected, so a change between
            // Disconnected and Reconnecting publishes false again.
            _eventBusService.Publish<NetworkStatusChangedEvent>(new NetworkStatusChangedEvent(status == NetworkStatusType.Connected));
        }

        /// <summary>
        /// Starts one task per host and waits for all of them, so the check takes as long as the
        /// slowest host. It returns true when any host passes. With no hosts the result is false,
        /// which leads to Reconnecting.
        /// </summary>
        private bool TestConnection()
        {
            try
            {
                var tasks = new List<Task<bool>>();
                foreach (var host in _hosts)
                {
                    // Each iteration gets its own loop variable in C#, so every task tests its own
                    // host.
                    var task = Task.Factory.StartNew(() =>
                    {
                        return RunHostConnectionTests(host);
                    });
                    tasks.Add(task);
                }

                Task.WaitAll(tasks.ToArray());

                return tasks.Any(task => task.Result);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// A test that returns false moves on to the next test, but one that throws ends the run
        /// for that host with false.
        /// </summary>
        private bool RunHostConnectionTests(string host)
        {
            _logger.Debug("Running connection tests for host " + host);
            foreach (var test in _connectionTests)
            {
                var testName = test.Key;
                var testMethod = test.Value;

                _logger.Debug("Running connection test '" + testName + "' for host " + host);
                try
                {
                    var result = testMethod(host);
                    if (result)
                    {
                        _logger.Debug("Connection test '" + testName + "' for host " + host + " passed successfully");
                        return true;
                    }

                    _logger.Debug("Connection test '" + testName + "' for host " + host + " has failed");
                }
                catch (Exception ex)
                {
                    _logger.Debug("Connection test '" + testName + "' for host " + host + " has failed. " + ex.Message);
                    return false;
                }
            }
            return false;
        }

        private bool DNSResolutionTest(string host)
        {
            try
            {
                var ips = Dns.GetHostEntry(host);

                // A lookup that succeeds but returns no addresses also counts as a failure.
                if (ips.AddressList.Length == 0)
                    return false;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private bool RemoteConnectionTest(string host)
        {
            try
            {
                using (TcpClient tcpClient = new TcpClient())
                {
                    // Connects to port 80 only. The wait below bounds the time, because the
                    // connect itself has no timeout.
                    IAsyncResult async = tcpClient.BeginConnect(host, 80, null, null);

                    var wh = async.AsyncWaitHandle;

                    try
                    {
                        // On timeout the client is closed to abandon the pending connect.
                        if (!async.AsyncWaitHandle.WaitOne(TimeSpan.FromMilliseconds(kRemoteConnectionTimeout), false))
                        {
                            tcpClient.Close();
                            return false;
                        }

                        // EndConnect throws if the connect failed, and the outer catch turns that
                        // into false.
                        tcpClient.EndConnect(async);
                    }
                    finally
                    {
                        // Releases the wait handle whether or not the connect finished.
                        wh.Close();
                    }
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private bool PingTest(string host)
        {
            Ping p = new Ping();
            try
            {
                PingReply reply = p.Send(host, kPingTimeout);
                // Any reply status other than Success, such as TimedOut, is a failure, and
                // exceptions are swallowed into the same result.
                if (reply.Status == IPStatus.Success)
                {
                    return true;
                }
            }
            catch
            {
                // ignored
            }

            return false;
        }

        private void VerifyInitialized()
        {
            if (_initialized)
                return;

            throw new InvalidOperationException("Network Manager is not initialized");
        }

        private bool IsNetworkAvailable()
        {
            // Only tells whether some network interface is up; internet access is left to
            // TestConnection.
            return System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();
        }
    }
}
