/*
 * Bridges the API object and the WebSocket sender in both directions: incoming text messages go to
 * ApiMethodInvoker on a pool thread, and each public event raised by APIAdapter becomes an
 * EventMessage sent through ISender. The second constructor wires the API, the invoker and the
 * event subscriptions; the parameterless one leaves them null. All forwarded events go through the
 * one _eventScheduler shared by every per-event handler.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Agent.Service.Communication;
using System.Reflection;
using Dratavo.Logging;
using Dratavo.Plugin;
using Dratavo.Common.Threading;
using Dratavo.Agent.Service.Protocol;

namespace Dratavo.Agent.Service {
    public class ApiHostAdapter : IMessageHandler {
        class GenericEventHandler {
            readonly string _eventName;
            readonly ApiHostAdapter _adapter;
            readonly ExclusiveTaskScheduler _scheduler;

            public GenericEventHandler(ApiHostAdapter adapter, APIAdapter api, EventInfo eventInfo, ExclusiveTaskScheduler scheduler) {
                _adapter = adapter;
                _eventName = eventInfo.Name;
                _scheduler = scheduler;
                // AddEventHandler needs the event's delegate type to be Action<object>; an event
                // with another delegate type makes it throw, so every public APIAdapter event must
                // take one object argument.
                eventInfo.AddEventHandler(api, new Action<object>(OnEvent));
            }

            async void OnEvent(object args) {
                await _scheduler.Run(async () => {
                    await _adapter.InvokeEvent(_eventName, args);
                });
            }
        }

        readonly ISender _sender;
        APIAdapter _api;
        ApiMethodInvoker _apiMethodInvoker;
        readonly ExclusiveTaskScheduler _eventScheduler = new ExclusiveTaskScheduler();

        public ApiHostAdapter() {
        }

        public ApiHostAdapter(ISender sender, ManualResetEvent shutdownToken)
            : this() {
            _sender = sender;
            _api = new APIAdapter();
            _apiMethodInvoker = new ApiMethodInvoker(_api, _sender, shutdownToken);
            RegisterToAllEvents();
        }

        private void RegisterToAllEvents() {
            foreach (var eventInfo in _api.GetType().GetEvents()) {
                // The handler is not stored anywhere; the delegate added to the event keeps it
                // alive for as long as _api lives.
                new GenericEventHandler(this, _api, eventInfo, _eventScheduler);
            }
        }

        internal async Task InvokeEvent(string name, object args) {
            try {
                await _sender?.SendAsync(new EventMessage { Name = name, Data = args });
            }
            catch (Exception ex) {
                // Failures are logged and swallowed because the caller is the async void OnEvent,
                // where an escaping exception would reach no caller.
                Logger.Error(ex, $"invoke event '{name}' error");
            }
        }

        public void OnMessage(string clientSessionId, string message, MessageType messageType) {
            switch (messageType) {
                case MessageType.Text:
                    // Task.Run lets the socket callback return at once instead of waiting for the
                    // method call; Ping, Binary and Unknown messages are dropped.
                    Task.Run(() =>
                    {
                        HandleTextMessage(clientSessionId, message);
                    });
                    break;
            }
        }

        void HandleTextMessage(string clientSessionId, string messageText) {
            try {
                _apiMethodInvoker.ExecuteMethod(clientSessionId, messageText);
            }
            catch (Exception e) {
                Logger.Error(e, $"invalid message: '{messageText}'");
            }
        }

        public Task ShutdownAsync() {
            return _api?.ShutdownAsync() ?? Task.CompletedTask;
        }
    }
}
