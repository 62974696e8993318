/*
 * Bridges socket-level voice session callbacks to VoiceManager through a private IVoiceClient
 * implementation. Connected must run before anything else: it creates the Dummy client, records
 * the session id and clears the expected-disconnect flag. Each later notification is forwarded to
 * the matching On* method on that Dummy, which re-raises it as an event wrapped in EventArgs<T>.
 * JoinSession hands the Dummy and the join response to VoiceManager.Instance.Connect. Transmit
 * requests travel the other way, from the adapter through the Dummy to VoiceManager.
 * LeaveSessionRequested marks the next OnDisconnect as expected, so that one disconnect is logged
 * and swallowed instead of raised.
 */
using System;
using System.ComponentModel.Composition;
using System.ServiceModel;
using Dratavo.Common.Base;
using Dratavo.Logging;
using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Voice;
using Dratavo.SocketInterface;
using Dratavo.SocketMessages;
using Dratavo.Tools.ProtoMQ;
using NorsaRex.Client;
using NorsaRex.Contracts;

namespace Dratavo.Radium.Desktop.Adapters
{
    public class VoiceClientAdapter : BaseClass, IDesktopAdapter
    {
        /// <summary>
        /// Set by LeaveSessionRequested and cleared by Connected or by the first OnDisconnect that
        /// consumes it, so it suppresses at most one Disconnect event.
        /// </summary>
        private bool _expectedDisconnect;
        /// <summary>
        /// Id passed to the most recent Connected call; Disconnected compares against it so that a
        /// disconnect for some other id is ignored.
        /// </summary>
        private string _sessionId;
        /// <summary>
        /// Null until Connected runs; every forwarding method below dereferences it without a
        /// check, so calling any of them first throws NullReferenceException.
        /// </summary>
        private Dummy _voiceClient;

        public void Initialize() { }

        /// <summary>
        /// Only arms the flag; the actual teardown arrives later through OnDisconnect.
        /// </summary>
        [AdapterIgnored]
        public void LeaveSessionRequested()
        {
            _expectedDisconnect = true;
        }

        public event EventHandler<SocketDisconnectEventArgs> Disconnect;
        public void OnDisconnect(SocketDisconnectReason reason)
        {
            // A disconnect that follows a requested leave is logged and consumed here. Resetting
            // the flag means a second, unrequested disconnect is still reported.
            if (_expectedDisconnect)
            {
                Logger.Debug("Client expected disconnect event.");
                _expectedDisconnect = false;
                return;
            }

            // Copying the delegate to a local keeps the null check and the invocation on the same
            // handler list even if a subscriber detaches in between.
            var e = Disconnect;
            if (e != null) e(this, new SocketDisconnectEventArgs(reason));
        }

        public void Connected(string id)
        {
            // Each call builds a fresh Dummy, so handlers attached to a previous instance no
            // longer receive notifications routed through this adapter.
            this._voiceClient = new Dummy {Id = id, ConnectionState = ConnectionState.Connected};
            // A leave requested on an earlier connection must not swallow a disconnect on this
            // one.
            _expectedDisconnect = false;
            _sessionId = id;
        }

        public void Connecting()
        {
        }

        public void Disconnected(string id)
        {
            // String equality is by value. If Connected has never run, _sessionId is null and only
            // a null id matches.
            if (_sessionId == id)
                VoiceManager.Instance.Disconnect();
        }

        public void JoinSession(string sessionID, JoinSessionResponse data, string avatarUrl)
        {
            // The session id is stored on the client before VoiceManager receives it, so Connect
            // sees it already set.
            _voiceClient.SessionID = sessionID;
            // Passes the same Dummy instance that all later notifications are forwarded to, which
            // links VoiceManager to this adapter's event stream.
            VoiceManager.Instance.Connect(new VoiceConnectionInfo(null), _voiceClient, data);
            VoiceManager.Instance.InitToastData(avatarUrl);
        }

        /// <summary>
        /// This and each forwarding method below passes its argument unchanged to the Dummy's On*
        /// counterpart, which raises the corresponding event.
        /// </summary>
        public void UserLeft(UserLeftNotification data)
        {
            _voiceClient.OnUserLeft(data);
        }

        public void UserJoined(UserJoinedNotification data)
        {
            _voiceClient.OnUserJoined(data);
        }

        public void UserUpdated(UserUpdatedNotification data)
        {
            _voiceClient.OnUserUpdated(data);
        }

        public void UserStartTransmission(TransmitStartNotification data)
        {
            _voiceClient.OnUserStartTransmission(data);
        }

        public void UserEndTransmission(TransmitEndNotification data)
        {
            _voiceClient.OnUserEndTransmission(data);
        }

        public void Failover(FailoverNotification data)
        {
            _voiceClient.OnFailover(data);
        }

        public void ChatMessageReceived(ChatMessageNotification data)
        {
            _voiceClient.OnChatMessageReceived(data);
        }

        public void ChatMessageResponse(ChatMessageResponse data)
        {
            _voiceClient.OnChatMessageResponse(data);
        }

        public void UserListUpdated(GetUsersResponse data)
        {
            _voiceClient.OnUserListUpdated(data);
        }

        public void PingUpdated(TimeSpan data)
        {
            _voiceClient.OnPingUpdated(data);
        }

        public void UserDisconnected(UserDisconnectNotification data)
        {
            _voiceClient.OnUserDisconnected(data);
        }

        public void AddPendingUsers(AddPendingUsersNotification data)
        {
            _voiceClient.OnAddPendingUsers(data);
        }

        public void RemovePendingUsers(RemovePendingUserNotification data)
        {
            _voiceClient.OnRemovePendingUsers(data);
        }

        public void VoiceInstanceChanged(VoiceInstanceChangedNotification data)
        {
            _voiceClient.OnVoiceInstanceChanged(data);
        }

        /// <summary>
        /// Outgoing direction: the request goes through the Dummy to VoiceManager.Instance.Transmit
        /// rather than straight to VoiceManager.
        /// </summary>
        public void TransmitStart()
        {
            _voiceClient.RequestTransmitStart();
        }

        public void TransmitEnd()
        {
            _voiceClient.RequestTransmitEnd();
        }

        /// <summary>
        /// Accepts the call and does nothing with the call id.
        /// </summary>
        public void DismissInvite(string callID)
        {
        }

        /// <summary>
        /// Private IVoiceClient implementation whose role is to turn the adapter's method calls
        /// into events and to route transmit requests to VoiceManager. Its sending members have
        /// empty bodies.
        /// </summary>
        private class Dummy : IVoiceClient, IDisposable
        {
            public string Id { get; set; }

            /// <summary>
            /// Derived from ConnectionState rather than stored separately, so setting
            /// ConnectionState is enough to change it.
            /// </summary>
            public bool IsConnected
            {
                get { return this.ConnectionState == ConnectionState.Connected; }
            }

            public int Port { get; set; }

            /// <summary>
            /// Sets the state first so that handlers of Disconnected read IsConnected as false.
            /// Local subscribers are notified before Laguna.VoiceClient.OnDisconnect is called.
            /// </summary>
            public void Disconnect(SocketDisconnectReason reason)
            {
                ConnectionState = ConnectionState.Disconnected;
                var handler = Disconnected;
                if (handler != null) handler(this, new SocketDisconnectEventArgs(reason));
                Laguna.VoiceClient.OnDisconnect(reason);
            }

            public event EventHandler<SocketDisconnectEventArgs> Disconnected;

            public string SessionID { get; set; }
            public long? AccessToken { get; set; }
            public ConnectionState ConnectionState { get; set; }

            public event EventHandler<SocketDisconnectEventArgs> DisconnectedSession;
            /// <summary>
            /// Unlike Disconnect, this only raises DisconnectedSession and leaves ConnectionState
            /// unchanged.
            /// </summary>
            public void OnDisconnectedSession(SocketDisconnectEventArgs e)
            {
                var handler = DisconnectedSession;
                if (handler != null) handler(this, e);
            }

            public event EventHandler<EventArgs<UserLeftNotification>> UserLeft;

            /// <summary>
            /// Every On* method in this class follows the same pattern: copy the event to a local,
            /// skip when there are no subscribers, otherwise wrap the payload in a new
            /// EventArgs&lt;T&gt; and raise it with this instance as sender.
            /// </summary>
            public void OnUserLeft(UserLeftNotification obj)
            {
                var handler = UserLeft;
                if (handler != null)
                    handler(this, new EventArgs<UserLeftNotification>(obj));
            }

            public event EventHandler<EventArgs<UserJoinedNotification>> UserJoined;
            public void OnUserJoined(UserJoinedNotification obj)
            {
                var handler = UserJoined;
                if (handler != null)
                    handler(this, new EventArgs<UserJoinedNotification>(obj));
            }

            public event EventHandler<EventArgs<UserUpdatedNotification>> UserUpdated;
            public void OnUserUpdated(UserUpdatedNotification obj)
            {
                var handler = UserUpdated;
                if (handler != null)
                    handler(this, new EventArgs<UserUpdatedNotification>(obj));
            }

            public event EventHandler<EventArgs<TransmitStartNotification>> UserStartTransmission;
            public void OnUserStartTransmission(TransmitStartNotification obj)
            {
                var handler = UserStartTransmission;
                if (handler != null)
                    handler(this, new EventArgs<TransmitStartNotification>(obj));
            }

            public event EventHandler<EventArgs<TransmitEndNotification>> UserEndTransmission;
            public void OnUserEndTransmission(TransmitEndNotification obj)
            {
                var handler = UserEndTransmission;
                if (handler != null)
                    handler(this, new EventArgs<TransmitEndNotification>(obj));
            }

            /// <summary>
            /// The event field is spelled VoiceTranmission, and OnVoiceTransmission raises that
            /// field.
            /// </summary>
            public event EventHandler<EventArgs<TransmitNotification>> VoiceTranmission;
            public void OnVoiceTransmission(TransmitNotification obj)
            {
                var handler = VoiceTranmission;
                if (handler != null)
                    handler(this, new EventArgs<TransmitNotification>(obj));
            }

            public event EventHandler<EventArgs<FailoverNotification>> Failover;
            public void OnFailover(FailoverNotification obj)
            {
                var handler = Failover;
                if (handler != null)
                    handler(this, new EventArgs<FailoverNotification>(obj));
            }

            public event EventHandler<EventArgs<ChatMessageNotification>> ChatMessageReceived;
            public void OnChatMessageReceived(ChatMessageNotification obj)
            {
                var handler = ChatMessageReceived;
                if (handler != null)
                    handler(this, new EventArgs<ChatMessageNotification>(obj));
            }

            public event EventHandler<EventArgs<ChatMessageResponse>> ChatMessageResponse;
            public void OnChatMessageResponse(ChatMessageResponse obj)
            {
                var handler = ChatMessageResponse;
                if (handler != null)
                    handler(this, new EventArgs<ChatMessageResponse>(obj));
            }

            public event EventHandler<EventArgs<GetUsersResponse>> UserListUpdated;
            public void OnUserListUpdated(GetUsersResponse obj)
            {
                var handler = UserListUpdated;
                if (handler != null)
                    handler(this, new EventArgs<GetUsersResponse>(obj));
            }

            public event EventHandler<EventArgs<TimeSpan>> PingUpdated;
            /// <summary>
            /// Raises the event with the value but does not assign the Ping property.
            /// </summary>
            public void OnPingUpdated(TimeSpan obj)
            {
                var handler = PingUpdated;
                if (handler != null)
                    handler(this, new EventArgs<TimeSpan>(obj));
            }

            public event EventHandler<EventArgs<UserDisconnectNotification>> UserDisconnected;
            public void OnUserDisconnected(UserDisconnectNotification obj)
            {
                var handler = UserDisconnected;
                if (handler != null)
                    handler(this, new EventArgs<UserDisconnectNotification>(obj));
            }

            public event EventHandler<EventArgs<AddPendingUsersNotification>> AddPendingUsers;
            public void OnAddPendingUsers(AddPendingUsersNotification obj)
            {
                var handler = AddPendingUsers;
                if (handler != null)
                    handler(this, new EventArgs<AddPendingUsersNotification>(obj));
            }

            public event EventHandler<EventArgs<RemovePendingUserNotification>> RemovePendingUsers;
            public void OnRemovePendingUsers(RemovePendingUserNotification obj)
            {
                var handler = RemovePendingUsers;
                if (handler != null)
                    handler(this, new EventArgs<RemovePendingUserNotification>(obj));
            }

            public event EventHandler<EventArgs<VoiceInstanceChangedNotification>> VoiceInstanceChanged;
            public void OnVoiceInstanceChanged(VoiceInstanceChangedNotification obj)
            {
                var handler = VoiceInstanceChanged;
                if (handler != null)
                    handler(this, new EventArgs<VoiceInstanceChangedNotification>(obj));
            }

            /// <summary>
            /// The adapter's TransmitStart and TransmitEnd end here, passing true to
            /// VoiceManager.Instance.
            /// </summary>
            public void RequestTransmitStart()
            {
                VoiceManager.Instance.Transmit(true);
            }

            public void RequestTransmitEnd()
            {
                VoiceManager.Instance.EndTransmit(true);
            }

            /// <summary>
            /// Plain auto-property that nothing in this file assigns.
            /// </summary>
            public TimeSpan Ping { get; set; }

            /// <summary>
            /// StartTransmit, EndTransmit, UpdateUser, Transmit, SendChatMessage, GetUserList and
            /// LeaveSession all have empty bodies, so calls through IVoiceClient to any of them
            /// have no effect on this client.
            /// </summary>
            public void StartTransmit()
            {
            }

            public void EndTransmit()
            {
            }

            public void UpdateUser(string optInStream, string optInVoice, string muted, string userType)
            {
            }

            public void Transmit(byte[] data)
            {
            }

            public void SendChatMessage(string message)
            {
            }

            public void GetUserList()
            {
            }

            public void LeaveSession()
            {
            }

            /// <summary>
            /// Empty: disposing this client neither clears its event subscribers nor changes
            /// ConnectionState.
            /// </summary>
            public void Dispose()
            {
            }
        }
    }
}
