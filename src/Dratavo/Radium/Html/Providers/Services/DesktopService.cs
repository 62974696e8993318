/*
 * Bridges desktop service endpoints to a socket client. OnRequest invokes DesktopServiceManager
 * and replies with an "OnResponse" message, and events fired by DesktopServiceManager are queued
 * in a nested EventBatcher whose background thread sends them every 100 ms. The server's lifecycle
 * callbacks drive a retry budget. OnConnecting starts a one-shot 10 s timer, and OnConnect stops
 * it and restores the budget. A timeout, an error while connecting, or a disconnect after
 * connecting each use up one attempt: the server is restarted, and once no attempts are left the
 * shutdown proxy is asked for a safe shutdown.
 */
namespace Dratavo.Radium.Html.Providers.Services
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using Dratavo.Common.Extensions;
    using Dratavo.Logging;
    using Dratavo.Radium.Desktop;
    using Dratavo.Radium.DesktopService.Features.Lifetime;
    using Dratavo.Radium.DesktopService.Framework;
    using Dratavo.Radium.Html.Providers.RadiumSockets;
    using Dratavo.Radium.Utilities;
    using Newtonsoft.Json.Linq;

    public sealed class DesktopService : SocketServiceBase, IDisposable
    {
        // How many times to retry the service connection before assuming it is lost
        private const int MaxConnectionAttempts = 3;

        /// <summary>
        /// 10000 ms, so each attempt gets 10 s to reach OnConnect before it counts as failed.
        /// </summary>
        private const int ConnectionTimeoutMs = 10000;

        /// <summary>
        /// Used to stop the client if the service is shut down or lost.
        /// </summary>
        private readonly IShutdownEventProxy _shutdownProxy;

        private readonly EventBatcher _eventBatcher;

        /// <summary>
        /// The server that HandleConnectionFailure stops and starts again.
        /// </summary>
        private readonly IRadiumSocketServer _connection;

        private readonly System.Timers.Timer _connectionTimeout;

        /// <summary>
        /// Starts as Disconnected, the enum's first (zero) value.
        /// </summary>
        private ConnectionState _connectionState;

        private bool _isDisposed;

        private int _connectionAttemptsRemaining = MaxConnectionAttempts;

        public DesktopService(string route, IShutdownEventProxy shutdownEventProxy, IRadiumSocketServer connection, ITimerProvider timerProvider)
            : base(route)
        {
            _connectionTimeout = timerProvider.Create();
            _connectionTimeout.Elapsed += OnConnectionTimedOut;
            // With AutoReset off, Elapsed fires at most once per Start.
            _connectionTimeout.AutoReset = false;

            _eventBatcher = new EventBatcher(SendEvents);

            // The event is static, so it keeps this instance reachable until Dispose unsubscribes.
            DesktopServiceManager.EventFired += DesktopServices_EventFired;
            ShutdownServiceManager.Instance.SetShutdownHandling(shutdownEventProxy);
            _shutdownProxy = shutdownEventProxy;
            _connection = connection;
        }

        /// <summary>
        /// Runs when no OnConnect arrived within the interval set in OnConnecting.
        /// </summary>
        private void OnConnectionTimedOut(object sender, System.Timers.ElapsedEventArgs e)
        {
            _connectionTimeout.Stop();
            Logger.Error("Service connection timed out!");
            HandleConnectionFailure();
        }

        public override void OnConnecting()
        {
            _connectionState = ConnectionState.Connecting;
            _connectionTimeout.Interval = ConnectionTimeoutMs;
            _connectionTimeout.Start();
            Logger.Info("Attempting Desktop Service connection.");
        }

        public override void OnConnect()
        {
            _connectionState = ConnectionState.Connected;
            _connectionTimeout.Stop();

            // Reset the retry count
            _connectionAttemptsRemaining = MaxConnectionAttempts;
            Logger.Info("Desktop Service connected!");
        }

        public override void OnDisconnect()
        {
            // Disconnects while Connecting or already Disconnected are ignored here, so an attempt
            // that failed that way is counted only by the timeout or OnError.
            if (_connectionState != ConnectionState.Connected)
            {
                Logger.Warn("Desktop Service disconnected before a connection was made!");
                return;
            }

            _connectionState = ConnectionState.Disconnected;
            Logger.Warn("Desktop Service disconnected!");
            HandleConnectionFailure();
        }

        public override void OnError()
        {
            Logger.Error("Desktop Service error!");
            // Only errors during an attempt count, and the timer is stopped first so that the same
            // attempt is not charged again when it elapses.
            if (_connectionState == ConnectionState.Connecting)
            {
                _connectionTimeout.Stop();
                HandleConnectionFailure();
            }
        }

        private void HandleConnectionFailure()
        {
            // The budget starts at 3. The first failure leaves 2 and restarts, the second leaves 1
            // and restarts, and the third reaches 0 and shuts down. Restarting calls Start, which
            // on the IPC adapter calls OnConnecting again and rearms the timer.
            if (--_connectionAttemptsRemaining > 0)
            {
                Logger.Info($"Attempting to reconnect. {_connectionAttemptsRemaining} attempts remaining");
                _connection.Stop();
                _connection.Start();
            }
            else
            {
                Logger.Warn("No connection retries remaining; performing safe shutdown.");
                _shutdownProxy.ShutdownSafely();
            }
        }

        /// <summary>
        /// Any data that is not a JObject, null included, gets a failure reply. Otherwise it
        /// becomes a dictionary for DesktopServiceManager.Call. If an exception is thrown, it is
        /// only logged, and no OnResponse is sent for that callbackID.
        /// </summary>
        public void OnRequest(long callbackID, string endpoint, object data)
        {
            try
            {
                var parameters = data as JObject;
                if (parameters == null)
                {
                    SendServiceActionCallResult(callbackID, endpoint, false, "Malformed request data.");
                    return;
                }

                var result = DesktopServiceManager.Call(endpoint, parameters.ToObject<Dictionary<string, object>>());
                if (result.CallFailed)
                {
                    SendServiceActionCallResult(callbackID, endpoint, false, result.FailureReason);
                    return;
                }

                // If this is a primitive type, don't call DSOM Serializer because it will return a JSON string of the primitive
                // (e.g. it will wrap the returned value in escaped string quotes)
                if (result.Result == null || IsPrimitive(result.Result.GetType()))
                {
                    SendServiceActionCallResult(callbackID, endpoint, true, result.Result);
                }
                else
                {
                    // The serialized text is wrapped in an object with a serializedResult
                    // property, which keeps it apart from a plain string result. For example, 5
                    // goes out as result 5, but a custom object goes out as result {
                    // serializedResult: text }.
                    var serializedResult = Serializer.SerializeObject(result.Result);
                    SendServiceActionCallResult(callbackID, endpoint, true, new { serializedResult });
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Error in OnRequest calling service endpoint '{endpoint}'", ex);
            }
        }

        private void SendServiceActionCallResult(long callbackID, string endpoint, bool success, object result)
        {
            // Every reply uses the method name "OnResponse" with a single object holding
            // callbackID, success and result.
            Send("OnResponse", new { callbackID, success, result });
        }

        /// <summary>
        /// For example, int, bool, string, DateTime, enums, Guid and TimeSpan count as primitive,
        /// but decimal does not, since the CLR does not treat it as a primitive type.
        /// </summary>
        private static bool IsPrimitive(Type type)
        {
            return type.IsPrimitive
                || type == typeof(DateTime)
                || type == typeof(string)
                || type.IsEnum
                || type == typeof(Guid)
                || type == typeof(TimeSpan);
        }

        private void DesktopServices_EventFired(object sender, EventProxyEventArgs e)
        {
            _eventBatcher.Enqueue(e);
        }

        private void SendEvents(EventProxyEventArgs[] events)
        {
            // Grouping reorders a batch by first appearance of each event name: a batch of A1, B1,
            // A2 is sent as A1, A2, B1. The event name is used as the method name, and Args is
            // wrapped in a one-element array so it reaches the client as a single argument instead
            // of being spread over params.
            foreach (var eventsGroup in events.GroupBy(e => e.EventName))
            {
                foreach (var e in eventsGroup)
                {
                    Send(eventsGroup.Key, new object[] { e.Args });
                }
            }
        }

        /// <summary>
        /// Repeated calls do nothing. The injected server and shutdown proxy are not touched.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            _isDisposed = true;
            DesktopServiceManager.EventFired -= DesktopServices_EventFired;
            _eventBatcher.Dispose();
            _connectionTimeout.Dispose();
        }

        private enum ConnectionState
        {
            Disconnected,
            Connected,
            Connecting
        }

        /// <summary>
        /// Takes events from any thread through a concurrent queue and sends them from its own
        /// loop, which the constructor starts and Dispose cancels.
        /// </summary>
        public sealed class EventBatcher : IDisposable
        {
            private const int MaxOutgoingBatchSize = 4;

            private static readonly TimeSpan ProcessQueueInterval = TimeSpan.FromMilliseconds(100);

            private readonly CancellationTokenSource _cancellationTokenSource;

            private readonly ConcurrentQueue<EventProxyEventArgs> _outgoingEvents = new ConcurrentQueue<EventProxyEventArgs>();

            /// <summary>
            /// Cleared by Dispose, so batches processed afterwards are dropped by the null check in
            /// Send.
            /// </summary>
            private Action<EventProxyEventArgs[]> _sendEvents;

            public EventBatcher(Action<EventProxyEventArgs[]> sendEvents)
            {
                _sendEvents = sendEvents;

                _cancellationTokenSource = new CancellationTokenSource();
                ThreadEx.TryRun("EventBatcher", QueueProcessingThread, ThreadPriority.Normal);
            }

            public void QueueProcessingThread()
            {
                try
                {
                    // The loop sleeps before each drain, so an event can wait about 100 ms.
                    // Cancellation is checked only once per cycle, so one more drain may run after
                    // Cancel.
                    while (!_cancellationTokenSource.Token.IsCancellationRequested)
                    {
                        Thread.Sleep(ProcessQueueInterval);

                        // Catching per cycle keeps one failed drain from ending the loop.
                        try
                        {
                            ProcessOutgoingEvents();
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            }

            public void Cancel()
            {
                Logger.Debug("Canceling Token");
                _cancellationTokenSource.Cancel();
            }

            public void Enqueue(EventProxyEventArgs e)
            {
                _outgoingEvents.Enqueue(e);
            }

            private void ProcessOutgoingEvents()
            {
                try
                {
                    // Send is the callback for each dequeued batch, with a maximum batch size of
                    // 4.
                    _outgoingEvents.DequeueAndProcessBatches(MaxOutgoingBatchSize, Send);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            }

            public void Send(EventProxyEventArgs[] events)
            {
                // Null or empty batches, and every batch after Dispose, are skipped.
                if (_sendEvents == null || events == null || !events.Any())
                {
                    return;
                }

                try
                {
                    _sendEvents(events);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            }

            public void Dispose()
            {
                // Events still queued at this point are never delivered, because _sendEvents is
                // cleared next.
                Cancel();
                _sendEvents = null;
            }
        }
    }
}
