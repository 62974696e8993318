/*
 * Bridges a message socket and APIAdapter in both directions. Incoming text messages are passed on
 * a background task to ApiMethodInvoker, which is built with the API, the sender, the key and the
 * shutdown event; outgoing API events are caught by one GenericEventHandler per event, wrapped in
 * an EventMessage, serialized to JSON and sent through the sender. The parameterless constructor
 * sets up only the serializer and leaves the sender, API and invoker unset, so only the
 * three-argument constructor gives a working adapter.
 */
namespace Dratavo.Plugin.Host
{
    using System;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;
    using API;
    using Common.Threading;
    using Communication;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using Newtonsoft.Json.Linq;
    using Protocol;

    public class ApiHostAdapter : IMessageHandler
    {
        private readonly ISender _sender;
        private APIAdapter _api;
        private ApiMethodInvoker _apiMethodInvoker;
        private readonly JsonSerializer _serializer;

        public ApiHostAdapter()
        {
            // With StringEnumConverter, enum values in event data go out as their names rather
            // than as numbers.
            _serializer = JsonSerializer.CreateDefault(new JsonSerializerSettings
                                                       {
                                                           Converters =
                                                           {
                                                               new StringEnumConverter()
                                                           }
                                                       });
        }

        public ApiHostAdapter(ISender sender, string apiKey, ManualResetEvent shutdownToken) : this()
        {
            _sender = sender;
            // The API is created and owned by this adapter; ShutdownAsync forwards to it.
            _api = new APIAdapter();
            _apiMethodInvoker = new ApiMethodInvoker(_api, _sender, apiKey, shutdownToken);

            RegisterToAllEvents();
        }

        private void RegisterToAllEvents()
        {
            // Each public event on APIAdapter gets its own handler and its own
            // ExclusiveTaskScheduler.
            foreach (EventInfo eventInfo in _api.GetType().GetEvents())
            {
                // Nothing stores this instance. The delegate added to the event keeps it reachable
                // for as long as the API holds the subscription.
                new GenericEventHandler(this, _api, eventInfo);
            }
        }

        /// <summary>
        /// Wraps the event name and data in an EventMessage, converts it with the enum-as-name
        /// serializer and sends it; any failure in serializing or sending is logged and not
        /// rethrown, so OnEvent never sees it.
        /// </summary>
        internal async Task InvokeEvent(string name, object args)
        {
            try
            {
                var message = JObject.FromObject(new EventMessage
                                                 {
                                                     Name = name,
                                                     Data = args
                                                 }, _serializer);

                await _sender?.SendAsync(message);
            }
            catch (Exception ex)
            {
                Dratavo.Logging.Logger.Error(ex, $"invoke event '{name}' error");
            }
        }

        public void OnMessage(string clientSessionId, string message, MessageType messageType)
        {
            switch (messageType)
            {
                case MessageType.Text:
                {
                    // The socket callback returns at once. Separate messages may run concurrently
                    // and in any order.
                    Task.Run(() =>
                             {
                                 HandleTextMessageAsync(clientSessionId, message);
                             });
                    break;
                }
                // These message types are dropped with no logging and no reply.
                case MessageType.Binary:
                case MessageType.Ping:
                case MessageType.Unknown:
                    // ignored
                    return;
            }
        }

        /// <summary>
        /// Runs synchronously despite its name; every exception from ExecuteMethod is logged
        /// together with the full message text and swallowed, so the task started in OnMessage does
        /// not fault.
        /// </summary>
        private void HandleTextMessageAsync(string clientSessionId, string messageText)
        {
            try
            {
                _apiMethodInvoker.ExecuteMethod(clientSessionId, messageText);
            }
            catch (Exception ex)
            {
                Dratavo.Logging.Logger.Error(ex, $"invalid message: '{messageText}'");
            }
        }

        public Task ShutdownAsync()
            => _api?.ShutdownAsync();

        /// <summary>
        /// Each instance has its own ExclusiveTaskScheduler, so whatever exclusivity the scheduler
        /// gives applies to one event only, not across different events.
        /// </summary>
        private class GenericEventHandler
        {
            private readonly string _eventName;
            private readonly ApiHostAdapter _adapter;
            private readonly ExclusiveTaskScheduler _exclusiveTaskScheduler;

            public GenericEventHandler(ApiHostAdapter adapter, APIAdapter api, EventInfo eventInfo)
            {
                _adapter = adapter;
                // The name is kept as declared on APIAdapter, so each outgoing message carries the
                // event's own name.
                _eventName = eventInfo.Name;
                // Every event on APIAdapter must be of type Action<object>. Otherwise
                // AddEventHandler throws and the constructor fails.
                eventInfo.AddEventHandler(api, (Action<object>) OnEvent);
                _exclusiveTaskScheduler = new ExclusiveTaskScheduler();
            }

            /// <summary>
            /// async void because it is the delegate attached to the event; the code that raises
            /// the event is not made to wait for the send to finish.
            /// </summary>
            private async void OnEvent(object args)
            {
                await _exclusiveTaskScheduler.Run(async () =>
                                                  {
                                                      await _adapter.InvokeEvent(_eventName, args);
                                                  });
            }
        }
    }
}
