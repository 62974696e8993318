/*
 * Connects the desktop UI to the voice and audio singletons. Public methods pass user actions such
 * as connecting, muting, volume changes and ringing on to VoiceManager.Instance and
 * AudioManager.Instance. The Raise* methods and the Connection_* handlers republish internal and
 * session events through this class's own events. OnStartedSessionWithResponse attaches the
 * Connection_* handlers to a session, and OnStoppedSessionWithResponse must later be called with
 * that same session to detach them. Shared state is the volume meter, which StartVolumeMeter
 * creates and StopVolumeMeter clears; the ringing token source and category, which are set and
 * cleared together; and one debouncer for voice activation levels.
 */
using DratavoAudioManager.Common;
using Dratavo.Common.Base;
using Dratavo.Common.Extensions;
using Dratavo.Common.Threading;
using Dratavo.Friends.NotificationContracts;
using Dratavo.Logging;
using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Desktop.Models.Sound;
using Dratavo.Radium.Desktop.Models.Voice;
using Dratavo.Radium.Networking;
using Dratavo.Radium.Voice;
using Dratavo.Radium.Voice.Audio;
using Dratavo.SocketInterface;
using Dratavo.SocketMessages;
using NorsaRex.Client;
using NorsaRex.Contracts;
using System;
using System.Linq;
using System.Net;
using System.Threading;

namespace Dratavo.Radium.Desktop.Adapters
{
    /// <summary>
    /// Events can only be raised from inside this class. Most raise paths copy the delegate into a
    /// local first, so a subscriber removed on another thread between the null check and the call
    /// cannot cause a null invocation.
    /// </summary>
    public class VoiceAdapter : BaseClass, IDesktopAdapter
    {
        public event Handler<AddPendingUsersNotification> AddPendingUsersNotification;
        public event Handler<ChatMessageNotification> ChatMessageNotification;
        public event Handler<ChatMessageResponse> ChatMessageResponse;
        public event Handler<FailoverNotification> FailoverNotification;
        public event Handler<GetUsersResponse> GetUsersResponse;
        public event Handler<JoinSessionResponseWrapper> JoinSessionResponse;
        public event Handler<RemovePendingUserNotification> RemovePendingUserNotification;
        public event Handler<TransmitEndNotification> TransmitEndNotification;
        public event Handler<TransmitStartNotification> TransmitStartNotification;
        public event Handler<UserDisconnectNotification> UserDisconnectedNotification;
        public event Handler<UserJoinedNotification> UserJoinedNotification;
        public event Handler<UserLeftNotification> UserLeftNotification;
        public event Handler<UserUpdatedNotification> UserUpdatedNotification;
        public event Handler<VoiceInstanceChangedNotification> VoiceInstanceChangedNotification;
        /// <summary>
        /// Carries whole milliseconds, truncated from the session's TimeSpan in
        /// Connection_PingUpdated.
        /// </summary>
        public event Handler<int> PingUpdated;
        /// <summary>
        /// Relays session disconnects with the original sender and args unchanged. Initialize also
        /// raises it directly, with ConnectionLost, when VoiceManager reports it is not connected.
        /// </summary>
        public event EventHandler<SocketDisconnectEventArgs> Disconnected;
        public event Handler<AudioHealthStatus> AudioHealthCheckUpdated;
        public event EventHandler<AutoGainControlPromptUpdatedEventArgs> AutoGainControlPromptUpdated;
        public event EventHandler<StartFriendCallEventArgs> StartFriendCall;
        public event Handler<int> StartAdHocCall;
        public event Handler<string> TryJoinCall;
        public event EventHandler<HandleVoiceInviteEventArgs> HandleVoiceInvite;
        public event EventHandler<VolumeMeterUpdatedEventArgs> VolumeMeterUpdated;
        public event EventHandler<VoiceActivationLevelUpdatedEventArgs> VoiceActivationLevelUpdated;
        public event EventHandler<OutputDeviceVolumeUpdatedEventArgs> OutputDeviceVolumeUpdated;
        public event EventHandler<InputDeviceVolumeUpdatedEventArgs> InputDeviceVolumeUpdated;
        public event EventHandler<LastJoinCodeUpdatedEventArgs> LastJoinCodeUpdated;
        public event EventHandler<SessionControlsWindowPositionUpdated> SessionControlsWindowPositionUpdated;
        public event EventHandler<LastAttemptedHostIdUpdatedEventArgs> LastAttemptedHostIdUpdated;
        public event EventHandler<PreferredVoicePortUpdatedEventArgs> PreferredVoicePortUpdated;
        public event EventHandler<OperatingSystemVoiceSettingsUpdatedEventArgs> OperatingSystemVoiceSettingsUpdated;
        public event EventHandler CallWindowClicked;
        public event EventHandler<UserVoiceStateUpdatedEventArgs> UserVoiceStateUpdated;
        public event Handler<bool> ToggleMuteCall;

        #region Fields
        /// <summary>
        /// Non-null only between StartVolumeMeter and StopVolumeMeter; StopVolumeMeter treats null
        /// as "not running", and DataAvailable drops samples while it is null.
        /// </summary>
        private SampleAggregator volumeMeter;
        private VoiceCall currentCall;
        /// <summary>
        /// One instance is shared by every debounced RaiseVoiceActivationLevelUpdated call, so
        /// rapid slider changes collapse through a single ten-second window.
        /// </summary>
        private readonly Debouncer voiceActivationDebouncer = new Debouncer(TimeSpan.FromSeconds(10));
        /// <summary>
        /// Non-null while a ringing loop started by StartRinging is live; its token is the one
        /// handed to TaskEx.Repeat, so cancelling it ends that loop.
        /// </summary>
        private CancellationTokenSource ringingCancellationTokenSource;
        /// <summary>
        /// Always assigned and cleared together with ringingCancellationTokenSource; StartRinging
        /// and StopRinging compare against it to decide whether a request matches the active
        /// ringing.
        /// </summary>
        private SoundCategory? ringingCategory;
        #endregion

        #region Constructors
        public VoiceAdapter()
        {
        }
#endregion

        #region Public Methods
        /// <summary>
        /// Builds the connection info from the call notification plus the caller's identity, then
        /// hands it to VoiceManager. IPAddress.Parse throws on a malformed or null address before
        /// any VoiceManager state is touched, so a bad notification leaves the manager as it was.
        /// </summary>
        public void Connect(int userID, string displayName, string avatarUrl, string authToken, string title, string callAvatarUrl, CallNotification call, Dratavo.Radium.Voice.CallContactType callContactType)
        {
            VoiceConnectionInfo connectionInfo = new VoiceConnectionInfo(AudioConstants.DefaultCodecInfo)
            {
                InviteUrl = call.InviteUrl,
                DisplayName = displayName,
                HostID = call.HostID,
                HostName = call.HostName,
                IPAddress = IPAddress.Parse(call.IpAddress),
                Port = 0,
                InstanceID = call.CallID,
                UserID = userID,
                GameID = call.GameID,
                AvatarUrl = avatarUrl,
                InGameName = "",
                InGameRegion = "",
                RegionName = call.RegionName,
                SessionType = call.CallType,
                AuthToken = authToken,
                AccessToken = call.AccessToken,
            };

            // CallContactType and Title are assigned before JoinServer so they are already set
            // when the join starts; the toast data is initialised only after the join call
            // returns.
            VoiceManager.Instance.CallContactType = callContactType;
            VoiceManager.Instance.Title = title;
            VoiceManager.Instance.JoinServer(connectionInfo, true);
            VoiceManager.Instance.InitToastData(avatarUrl);
        }

        /// <summary>
        /// Refreshes the toast avatar and title of the current call without reconnecting or
        /// touching the session.
        /// </summary>
        public void UpdateCallInfo(string avatarUrl, string title)
        {
            VoiceManager.Instance.ToastAvatarUrl = avatarUrl;
            VoiceManager.Instance.Title          = title;
        }

        /// <summary>
        /// Null means the server did not report that flag, so the stored value is kept. For
        /// example, (true, null) sets IsModMuted to true and leaves IsModDeafened unchanged.
        /// </summary>
        private void UpdateModMutedDeafenedStatus(bool? isModMuted, bool? isModDeafened)
        {
            if (isModMuted != null)
            {
                VoiceManager.Instance.IsModMuted = isModMuted.Value;
            }
            if (isModDeafened != null)
            {
                VoiceManager.Instance.IsModDeafened = isModDeafened.Value;
            }
        }

        /// <summary>
        /// Only these four fields of the request are passed to VoiceManager; any other fields on
        /// the request are ignored here.
        /// </summary>
        public void UpdateUserRequest(UpdateUserRequest request)
        {
            VoiceManager.Instance.UpdateUser(request.DisplayName, request.AvatarUrl, request.InGameName, request.InGameRegion);
        }

        public void ChatMessageRequest(ChatMessageRequest request)
        {
            VoiceManager.Instance.SendChatMessage(request.Body);
        }

        public void GetUsersRequest()
        {
            // Do nothing, we get these kicked off from the server on a regular interval
        }

        /// <summary>
        /// The voice client is told about the leave before VoiceManager hangs up; isConnecting is
        /// passed straight through to Hangup.
        /// </summary>
        public void LeaveSessionRequest(bool isConnecting = false)
        {
            Laguna.VoiceClient.LeaveSessionRequested();
            VoiceManager.Instance.Hangup(isConnecting);
        }

        /// <summary>
        /// Brings the adapter back to a known state: any running meter is stopped, a lost
        /// connection is reported, the current legacy-audio flag is republished and any ringing is
        /// cancelled.
        /// </summary>
        void IDesktopAdapter.Initialize()
        {
            StopVolumeMeter();

            if (!VoiceManager.Instance.IsConnected)
            {
                // A synthetic disconnect with this adapter as sender, so Disconnected subscribers
                // learn that no call is live even if no session raised one.
                Connection_Disconnected(this, new SocketDisconnectEventArgs(SocketDisconnectReason.ConnectionLost));
            }

            // Publishes the current AudioManager flag so listeners receive a value even when
            // nothing has changed since they subscribed.
            OnOperatingSystemVoiceSettingsUpdated(AudioManager.Instance.IsLegacyAudio);

            // Any ringing sounds happening will now be wrong if this is the case. Let's stop those too.
            if (ringingCancellationTokenSource != null)
            {
                // Cancelling before the fields are cleared stops the running repeat loop. Clearing
                // both fields, as StopRinging does, means a later StartRinging for the same
                // category is not rejected as a duplicate.
                ringingCancellationTokenSource.Cancel();
                ringingCancellationTokenSource = null;
                ringingCategory = null;
            }
        }

        [AdapterIgnored]
        private void OnOperatingSystemVoiceSettingsUpdated(bool isLegacyAudio)
        {
            var handler = OperatingSystemVoiceSettingsUpdated;
            if (handler != null)
            {
                handler.Invoke(this, new OperatingSystemVoiceSettingsUpdatedEventArgs(isLegacyAudio));
            }
        }

        public void ListenForPushToTalkNewKeyBind(bool shouldListenForNewPushToTalkKey)
        {
        }

        [AdapterIgnored]
        internal void RaiseStartFriendCall(string webFriendAsJson)
        {
            var handler = StartFriendCall;
            if (handler != null)
            {
                handler.Invoke(this, new StartFriendCallEventArgs(webFriendAsJson));
            }
        }

        [AdapterIgnored]
        public void RaiseStartAdHocCall(int gameID)
        {
            var handler = StartAdHocCall;
            if (handler != null)
            {
                handler.Invoke(this, gameID);
            }
        }

        [AdapterIgnored]
        public void RaiseTryJoinCall(string joinCode)
        {
            var handler = TryJoinCall;
            if (handler != null)
            {
                // The code is normalised through FindJoinCode only when someone is subscribed;
                // with no subscribers nothing is looked up or raised.
                joinCode = VoiceManager.Instance.FindJoinCode(joinCode);

                handler.Invoke(this, joinCode);
            }
        }

        [AdapterIgnored]
        internal void RaiseHandleVoiceInvite(string inviteUrl, bool isAccepted)
        {
            var handler = HandleVoiceInvite;
            if (handler != null)
            {
                handler.Invoke(this, new HandleVoiceInviteEventArgs(inviteUrl, isAccepted));
            }
        }

        [AdapterIgnored]
        internal void RaiseAutoGainControlPromptUpdated(bool enabled)
        {
            var handler = AutoGainControlPromptUpdated;
            if (handler != null)
            {
                handler.Invoke(this, new AutoGainControlPromptUpdatedEventArgs(enabled));
            }
        }

        [AdapterIgnored]
        public void RaiseAudioHealthChanged(AudioHealthStatus status)
        {
            var handler = AudioHealthCheckUpdated;
            if (handler != null)
            {
                handler.Invoke(this, status);
            }
        }

        /// <summary>
        /// A precondition: call this only while VoiceManager has a current user, or it throws. The
        /// id argument, not the current user's ID, becomes the ClientID of the raised notification.
        /// </summary>
        [AdapterIgnored]
        internal void RaiseVoiceState(int id, bool isTransmitting)
        {
            VoiceUser user = VoiceManager.Instance.CurrentUser;

            if (user == null)
            {
                throw new Exception("Current VoiceUser was null");
            }

            // True raises TransmitStartNotification and false raises TransmitEndNotification; only
            // one of the two is ever raised per call.
            if (isTransmitting)
            {
                var handler = TransmitStartNotification;
                if (handler != null)
                {
                    handler.Invoke(this, new TransmitStartNotification { ClientID = id });
                }
            }
            else
            {
                var handler = TransmitEndNotification;
                if (handler != null)
                {
                    handler.Invoke(this, new TransmitEndNotification { ClientID = id });
                }
            }
        }

        [AdapterIgnored]
        public void RaiseUserVoiceStateChanged(VoiceUser user)
        {
            // The args are a snapshot of four fields taken at call time. user must not be null
            // while a subscriber is attached, because its fields are read only inside this branch.
            var handler = UserVoiceStateUpdated;
            if (handler != null)
            {
                var json = new UserVoiceStateUpdatedEventArgs
                {
                    ClientID = user.ID,
                    UserID = user.UserID,
                    Volume = user.Volume,
                    IsMuted = user.IsMuted
                };

                handler.Invoke(this, json);
            }
        }

        [AdapterIgnored]
        public void RaiseToggleMuteSound(bool shouldMute)
        {
            var handler = ToggleMuteCall;
            if (handler != null)
            {
                handler.Invoke(this, shouldMute);
            }
        }

        /// <summary>
        /// Finds the participant by session client ID (VoiceUser.ID, not UserID) and returns the
        /// resulting mute state, or false when nobody has that ID. MuteMic and MuteUser take no
        /// target state, so the equality check first makes sure they run only when a change is
        /// wanted. Example: person already muted and shouldMute true returns true with no call.
        /// </summary>
        public bool MutePerson(int id, bool shouldMute)
        {
            VoiceUser person = VoiceManager.Instance.Users.FirstOrDefault(u => u.ID == id);
            if (person == null)
            {
                Logger.Debug("User {0} is not in the call.", id);
                return false;
            }
            if (person.IsMuted == shouldMute)
            {
                return person.IsMuted;
            }
            // The local participant is muted through the microphone path rather than MuteUser, so
            // muting yourself from the participant list behaves like the mic toggle.
            if (IsCurrentUser(person))
            {
                VoiceManager.Instance.MuteMic();
                return person.IsMuted;
            }
            VoiceManager.Instance.MuteUser(person);
            return person.IsMuted;
        }

        /// <summary>
        /// Same pattern as MutePerson, but only for the local participant. It throws when there is
        /// no current user and otherwise returns IsMuted as read after the toggle.
        /// </summary>
        public bool MuteMic(bool shouldMute)
        {
            VoiceUser user = VoiceManager.Instance.CurrentUser;
            if (user == null)
            {
                throw new Exception("Current VoiceUser was null");
            }
            if (user.IsMuted == shouldMute)
            {
                return user.IsMuted;
            }
            VoiceManager.Instance.MuteMic();
            return user.IsMuted;
        }

        /// <summary>
        /// The comparison uses VoiceManager.PlaybackMuted rather than the user's IsMuted; the
        /// current-user check only enforces that a call is active before MuteCall runs.
        /// </summary>
        public bool MuteCall(bool shouldMute)
        {
            VoiceUser user = VoiceManager.Instance.CurrentUser;
            if (user == null)
            {
                throw new Exception("Current VoiceUser was null");
            }
            if (VoiceManager.Instance.PlaybackMuted == shouldMute)
            {
                return VoiceManager.Instance.PlaybackMuted;
            }
            VoiceManager.Instance.MuteCall();
            return VoiceManager.Instance.PlaybackMuted;
        }

        /// <summary>
        /// Applies the level straight to AudioManager; unlike RaiseOutputDeviceVolumeUpdated,
        /// nothing is saved to settings and no event is raised.
        /// </summary>
        public void SetOutputSliderVolume(float volume)
        {
            AudioManager.Instance.PlaybackVolumeLevel = volume;
        }

        /// <summary>
        /// Applies the level straight to AudioManager, with no settings save and no event, in
        /// contrast to RaiseInputDeviceVolumeUpdated.
        /// </summary>
        public void SetInputSliderVolume(float volume)
        {
            AudioManager.Instance.RecordingVolumeLevel = volume;
        }

        public void TestPlayback()
        {
            AudioManager.Instance.TestPlayback();
        }

        /// <summary>
        /// Only true has an effect; passing false does not undo an earlier boost.
        /// </summary>
        public void AutoBoostMicrophoneVolume(bool shouldBoost)
        {
            if (shouldBoost)
            {
                AudioManager.Instance.BoostMicLevel();
            }
        }

        public void AutoGainControl(bool shouldEnable)
        {
            AudioManager.Instance.ToggleGainControl(shouldEnable);
        }

        public void EnsurePushToTalkMonitoring()
        {
            BaseSingleton<VoiceManager>.Instance.UpdateThreshold();
        }

        /// <summary>
        /// Looks up the participant by session client ID. An unknown ID is logged at debug level
        /// and ignored, so the call never throws for a participant who has left.
        /// </summary>
        public void SetUserVolume(float volume, int id)
        {
            VoiceUser person = VoiceManager.Instance.Users.FirstOrDefault(u => u.ID == id);
            if (person == null)
            {
                Logger.Debug("User {0} is not in the call.", id);
                return;
            }
            person.Volume = volume;
        }

        /// <summary>
        /// Returns 0.5 for an unknown ID, so callers cannot tell a missing participant from one
        /// whose volume is exactly 0.5.
        /// </summary>
        public float GetUserVolume(int id)
        {
            VoiceUser person = VoiceManager.Instance.Users.FirstOrDefault(u => u.ID == id);
            if (person == null)
            {
                Logger.Debug("User {0} is not in the call.", id);
                return 0.5f; // default
            }
            return person.Volume;
        }
#endregion

#region Private Event Handling Methods
        /// <summary>
        /// Compares by reference, so a different VoiceUser object carrying the same ID is not
        /// treated as the current user.
        /// </summary>
        private static bool IsCurrentUser(VoiceUser u)
        {
            return u == VoiceManager.Instance.CurrentUser;
        }

        // This handles all events relating to our in-structure voice sockets
        [AdapterIgnored]
        internal void OnStartedSessionWithResponse(IVoiceClient session, VoiceConnectionInfo connectionInfo, JoinSessionResponse response)
        {
            // Disconnected or Mistake
            session.DisconnectedSession += Connection_Disconnected;

            // Normal true state updaters
            session.UserLeft += Connection_UserLeft;
            // Every subscription made here has a matching removal in OnStoppedSessionWithResponse.
            // Calling this twice for one session without stopping in between attaches each handler
            // twice, and every event is then forwarded twice.
            session.UserJoined += Connection_UserJoined;
            session.UserUpdated += Connection_UserUpdated;

            // Transmits true state updaters
            session.UserStartTransmission += Connection_StartTransmit;
            session.UserEndTransmission += Connection_EndTransmit;

            // Failover True state updaters
            session.Failover += Connection_FailoverNotification;

            session.ChatMessageReceived += Connection_ChatMessageReceived;
            session.ChatMessageResponse += Connection_ChatMessageResponse;
            session.UserListUpdated += Connection_GetUsersResponse;
            session.PingUpdated += Connection_PingUpdated;

            session.UserDisconnected += Connection_UserDisconnected;

            // These deal with pending users
            session.AddPendingUsers += Connection_AddPendingUsers;
            session.RemovePendingUsers += Connection_RemovePendingUser;

            // Voice Instance Changed
            session.VoiceInstanceChanged += Connection_VoiceInstanceChanged;

            //Get mod mute/deafen saved state since this only changes on server response
            var currentUser = response.Users?.FirstOrDefault(i => i.UserID == response.CurrentUserID);
            if (currentUser != null)
            {
                // Seeds the mod mute/deafen state from the join response before
                // JoinSessionResponse is raised, so handlers of that event already see it.
                UpdateModMutedDeafenedStatus(currentUser.IsModMuted, currentUser.IsModDeafened);
            }

            // Raise event that we just joined a new call
            Handler<JoinSessionResponseWrapper> joinSessionResponseHandler = JoinSessionResponse;
            if (joinSessionResponseHandler != null)
            {
                joinSessionResponseHandler(this, new JoinSessionResponseWrapper
                {
                    HostName = connectionInfo.HostName,
                    IpAddress = connectionInfo.IPAddress.ToString(),
                    AccessToken = session.AccessToken.HasValue ? session.AccessToken.GetValueOrDefault() : 0,
                    HostID = connectionInfo.HostID,
                    RegionName = connectionInfo.RegionName,
                    InviteUrl = connectionInfo.InviteUrl,
                    InviteCode = VoiceManager.Instance.FindJoinCode(connectionInfo.InviteUrl),
                    CallType = response.Type,
                    CallID = connectionInfo.InstanceID,
                    Response = response,
                });
            }

            // Sends the session's current ping at once, with the session as sender, so subscribers
            // have a value before the session raises its first PingUpdated.
            Connection_PingUpdated(session, new EventArgs<TimeSpan>(session.Ping));
        }

        // This handles all events relating to our in-structure voice sockets
        [AdapterIgnored]
        internal void OnStoppedSessionWithResponse(IVoiceClient session)
        {
            // Disconnected or Mistake
            session.DisconnectedSession -= Connection_Disconnected;

            // Normal true state updaters
            session.UserLeft -= Connection_UserLeft;
            session.UserJoined -= Connection_UserJoined;
            session.UserUpdated -= Connection_UserUpdated;

            // Transmits true state updaters
            session.UserStartTransmission -= Connection_StartTransmit;
            session.UserEndTransmission -= Connection_EndTransmit;

            // Failover True state updaters
            session.Failover -= Connection_FailoverNotification;

            session.ChatMessageReceived -= Connection_ChatMessageReceived;
            session.ChatMessageResponse -= Connection_ChatMessageResponse;
            session.UserListUpdated -= Connection_GetUsersResponse;
            session.PingUpdated -= Connection_PingUpdated;

            session.UserDisconnected -= Connection_UserDisconnected;

            // These deal with pending users
            session.AddPendingUsers -= Connection_AddPendingUsers;
            session.RemovePendingUsers -= Connection_RemovePendingUser;

            // Voice Instance Changed
            session.VoiceInstanceChanged -= Connection_VoiceInstanceChanged;
        }

        // Do proxy method calls
        private void Connection_Disconnected(object sender, SocketDisconnectEventArgs eventArgs)
        {
            var handler = Disconnected;
            if (handler != null)
            {
                handler.Invoke(sender, eventArgs);
            }
        }

        private void Connection_UserLeft(object sender, EventArgs<UserLeftNotification> eventArgs)
        {
            var handler = UserLeftNotification;
            if (handler != null)
            {
                handler.Invoke(sender, eventArgs.Value);
            }
        }

        private void Connection_UserJoined(object sender, EventArgs<UserJoinedNotification> eventArgs)
        {
            var handler = UserJoinedNotification;
            if (handler != null)
            {
                handler.Invoke(sender, eventArgs.Value);
            }
        }

        private void Connection_UserUpdated(object sender, EventArgs<UserUpdatedNotification> eventArgs)
        {
            try
            {
                // The event's ID is a session client ID, matched against VoiceUser.ID. Only when
                // that participant's UserID equals the signed-in account's UserID are the local
                // mod flags updated.
                VoiceUser user = VoiceManager.Instance.Users.FirstOrDefault(i => i.ID == eventArgs.Value.ID);
                if (user != null && user.UserID == BaseSingleton<ServiceProxy>.Instance.UserID)
                {
                    UpdateModMutedDeafenedStatus(eventArgs.Value.IsModMuted, eventArgs.Value.IsModDeafened);
                }
            }
            catch (Exception e)
            {
                // A failed lookup is logged rather than rethrown, so the update notification below
                // is still forwarded.
                Logger.Error(e);
            }

            var handler = UserUpdatedNotification;
            if (handler != null)
            {
                handler.Invoke(sender, eventArgs.Value);
            }
        }

        private void Connection_StartTransmit(object sender, EventArgs<TransmitStartNotification> eventArgs)
        {
            VoiceUser user = VoiceManager.Instance.CurrentUser;
            // Notifications about the local client are dropped, so only other participants'
            // transmit starts are forwarded. With no current user, every notification passes
            // through.
            if (user != null && user.ID == eventArgs.Value.ClientID)
            {
                return;
            }

            var handler = TransmitStartNotification;
            if (handler != null)
            {
                handler.Invoke(sender, eventArgs.Value);
            }
        }

        private void Connection_EndTransmit(object sender, EventArgs<TransmitEndNotification> eventArgs)
        {
            VoiceUser user = VoiceManager.Instance.CurrentUser;
            // Mirrors Connection_StartTransmit: the local client's transmit end is dropped and all
            // others are forwarded.
            if (user != null && user.ID == eventArgs.Value.ClientID)
            {
                return;
            }

            var handler = TransmitEndNotification;
            if (handler != null)
            {
                handler.Invoke(sender, eventArgs.Value);
            }
        }

        private void Connection_FailoverNotification(object sender, EventArgs<FailoverNotification> eventArgs)
        {
            var handler = FailoverNotification;
            if (handler != null)
            {
                handler.Invoke(sender, eventArgs.Value);
            }
        }

        private void Connection_ChatMessageReceived(object sender, EventArgs<ChatMessageNotification> eventArgs)
        {
            var handler = ChatMessageNotification;
            if (handler != null)
            {
                // Subscribers get a new notification holding only Body, SenderID and Timestamp,
                // not the session's original object.
                handler.Invoke(sender, new ChatMessageNotification
                {
                    Body = eventArgs.Value.Body,
                    SenderID = eventArgs.Value.SenderID,
                    Timestamp = eventArgs.Value.Timestamp
                });
            }
        }

        private void Connection_ChatMessageResponse(object sender, EventArgs<ChatMessageResponse> eventArgs)
        {
            var handler = ChatMessageResponse;
            if (handler != null)
            {
                handler.Invoke(sender, eventArgs.Value);
            }
        }

        private void Connection_GetUsersResponse(object sender, EventArgs<GetUsersResponse> eventArgs)
        {
            // Get modded status of local user first, to save, then go to default behaviors with the rest
            try
            {
                // Matches the signed-in account by UserID rather than client ID. A null Users list
                // throws here, but the catch below logs it and the response is still forwarded.
                var currentUser = eventArgs.Value.Users.FirstOrDefault(i => i.UserID == BaseSingleton<ServiceProxy>.Instance.UserID);
                if (currentUser != null)
                {
                    UpdateModMutedDeafenedStatus(currentUser.IsModMuted, currentUser.IsModDeafened);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }

            var handler = GetUsersResponse;
            if (handler != null)
            {
                handler.Invoke(sender, eventArgs.Value);
            }
        }

        private void Connection_PingUpdated(object sender, EventArgs<TimeSpan> eventArgs)
        {
            var handler = PingUpdated;
            if (handler != null)
            {
                // The cast truncates toward zero: a TimeSpan of 45.9 ms is reported as 45.
                handler.Invoke(sender, (int)eventArgs.Value.TotalMilliseconds);
            }
        }

        private void Connection_UserDisconnected(object sender, EventArgs<UserDisconnectNotification> eventArgs)
        {
            var handler = UserDisconnectedNotification;
            if (handler != null)
            {
                handler.Invoke(sender, eventArgs.Value);
            }
        }

        private void Connection_AddPendingUsers(object sender, EventArgs<AddPendingUsersNotification> eventArgs)
        {
            var handler = AddPendingUsersNotification;
            if (handler != null)
            {
                handler.Invoke(sender, eventArgs.Value);
            }
        }

        private void Connection_RemovePendingUser(object sender, EventArgs<RemovePendingUserNotification> eventArgs)
        {
            var handler = RemovePendingUserNotification;
            if (handler != null)
            {
                handler.Invoke(sender, eventArgs.Value);
            }
        }

        private void Connection_VoiceInstanceChanged(object sender, EventArgs<VoiceInstanceChangedNotification> eventArgs)
        {
            var handler = VoiceInstanceChangedNotification;
            if (handler != null)
            {
                handler.Invoke(sender, eventArgs.Value);
            }
        }
#endregion

#region Private Callback Methods
        public void StartVolumeMeter()
        {
            // Each call creates a fresh aggregator. Call StopVolumeMeter first when a meter may
            // already be running, as Initialize does, or DataAvailable gains a second subscription
            // and the earlier aggregator stays attached.
            volumeMeter = new SampleAggregator
            {
                NotificationCount = 400
            };
            volumeMeter.MaximumCalculated += VolumeMeterMaximumCalculated;

            AudioManager.Instance.DataAvailable += DataAvailable;

            try
            {
                // Recording and playback are started under this type's name, and StopVolumeMeter
                // stops them under that same name. A failure is only logged, so the subscriptions
                // stay in place for StopVolumeMeter to remove.
                AudioManager.Instance.StartRecording(GetType().Name);
                AudioManager.Instance.StartPlayback(GetType().Name);
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        /// <summary>
        /// Returns early when no meter exists, so it can be called any number of times.
        /// DataAvailable is detached before recording stops, and the aggregator handler is removed
        /// last, just before the field is cleared.
        /// </summary>
        public void StopVolumeMeter()
        {
            if (volumeMeter == null)
            {
                return;
            }

            AudioManager.Instance.DataAvailable -= DataAvailable;

            try
            {
                AudioManager.Instance.StopPlayback(GetType().Name);
                AudioManager.Instance.StopRecording(GetType().Name);
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }

            volumeMeter.MaximumCalculated -= VolumeMeterMaximumCalculated;
            volumeMeter = null;
        }

        private void DataAvailable(object sender, WaveInEventArgs e)
        {
            // Reads the field once into a local, so a StopVolumeMeter that clears the field during
            // this loop does not change the meter used for this buffer.
            SampleAggregator meter = volumeMeter;
            if (meter == null)
            {
                return;
            }

            try
            {
                // Steps two bytes at a time, reading each pair as a signed 16-bit sample in the
                // machine's byte order.
                for (int i = 0; i < e.BytesRecorded; i += 2)
                {
                    var value = BitConverter.ToInt16(e.Buffer, i);
                    // Scales to roughly -1..1: 32767 becomes 1.0, 16384 becomes about 0.5, and
                    // -32768 becomes about -1.00003.
                    float sample = value / 32767f;
                    meter.Add(sample);
                }
            }
            catch
            {
                /* Trap null reference on shutdown */
            }
        }

        private void VolumeMeterMaximumCalculated(object sender, MaxSampleEventArgs e)
        {
            // The peak is the larger magnitude of the extremes. For example, max 0.4 and min -0.7
            // give 0.7. The clamp catches the -32768 case, which would otherwise report about
            // 1.00003.
            var volumePeak = Math.Max(e.MaxSample, Math.Abs(e.MinSample));
            if (volumePeak > 1.0f)
            {
                volumePeak = 1f;
            }

            // The event is raised through TaskEx.TryRun rather than directly inside this
            // aggregator callback.
            TaskEx.TryRun(() => OnVolumeMeterUpdated(volumePeak));
        }

        private void OnVolumeMeterUpdated(double volumePeak)
        {
            var handler = VolumeMeterUpdated;
            if (handler != null)
            {
                handler.Invoke(this, new VolumeMeterUpdatedEventArgs(volumePeak));
            }
        }

        [AdapterIgnored]
        public void RaiseVoiceActivationLevelUpdated(double level, bool debounce = true)
        {
            // Get rid of jitters
            if (debounce)
            {
                voiceActivationDebouncer.Debounce(() => InternalRaiseVoiceActivationLevelUpdated(level));
            }
            else
            {
                InternalRaiseVoiceActivationLevelUpdated(level);
            }
        }

        [AdapterIgnored]
        public void InternalRaiseVoiceActivationLevelUpdated(double level)
        {
            var handler = VoiceActivationLevelUpdated;

            if (handler != null)
            {
                handler.Invoke(this, new VoiceActivationLevelUpdatedEventArgs
                {
                    ActivationLevel = level,
                });
            }
        }

        [AdapterIgnored]
        public void RaiseOutputDeviceVolumeUpdated(float volume)
        {
            //Save volume change to laguna settings
            Laguna.Config(c =>
            {
                c.Settings.Voice.OutputDevice.Volume = volume;
                return volume;
            });

            //Apply output volume after save
            var handler = OutputDeviceVolumeUpdated;
            if (handler != null)
            {
                handler.Invoke(this, new OutputDeviceVolumeUpdatedEventArgs { Volume = volume });
            }
        }

        [AdapterIgnored]
        public void RaiseInputDeviceVolumeUpdated(float value)
        {
            // This compares against the stored volume, so it must run before the save below
            // overwrites it. Example: stored 0.8, new 0.5 and AutoAdjust on, so the activation
            // level resets to the default and is raised without debounce; raising the volume
            // leaves it unchanged.
            if (value < Laguna.Config(c => c.Settings.Voice.InputDevice.Volume))
            {
                if (Laguna.Config(c => c.Settings.Voice.VoiceActivation.AutoAdjust))
                {
                    // They adjusted their volume down; reset voice activation to the default threshold.
                    AudioManager.Instance.VoiceActivationLevel = AudioConstants.DefaultVoiceActivationThreshold;

                    RaiseVoiceActivationLevelUpdated(AudioConstants.DefaultVoiceActivationThreshold, false);
                }
            }

            //Save volume change to laguna settings
            Laguna.Config(c =>
            {
                c.Settings.Voice.InputDevice.Volume = value;
                return value;
            });

            //Apply volume changes after save
            var handler = InputDeviceVolumeUpdated;
            if (handler != null)
            {
                handler.Invoke(this, new InputDeviceVolumeUpdatedEventArgs { Volume = value });
            }

            if (value == 0f)
            {
                // StackTrace(1, true) skips this method's own frame and includes file information,
                // so the log shows which caller set the volume to zero.
                Logger.Warn("Input volume was set to 0, probably because they muted their mic", new System.Diagnostics.StackTrace(1, true));
            }
        }

        [Obsolete]
        [AdapterIgnored]
        public void RaiseLastJoinCodeUpdated(string inviteUrl)
        {
        }

        [AdapterIgnored]
        public void RaiseSessionControlsWindowPositionUpdated(double x, double y)
        {
            var handler = SessionControlsWindowPositionUpdated;
            if (handler != null)
            {
                handler.Invoke(this, new SessionControlsWindowPositionUpdated { X = x, Y = y });
            }
        }

        [AdapterIgnored]
        public void RaiseLastAttemptedHostIdUpdated(int hostId)
        {
            var handler = LastAttemptedHostIdUpdated;
            if (handler != null)
            {
                handler.Invoke(this, new LastAttemptedHostIdUpdatedEventArgs { LastAttemptedHostId = hostId });
            }
        }

        [AdapterIgnored]
        public void RaisePreferredVoicePortUpdated(int port)
        {
            var handler = PreferredVoicePortUpdated;
            if (handler != null)
            {
                handler.Invoke(this, new PreferredVoicePortUpdatedEventArgs { Port = port });
            }
        }

        [AdapterIgnored]
        public bool HasUserChangedCurrentDeviceGainControl()
        {
            var fingerprint = GetCurrentRecordingFingerprint();

            if (fingerprint == null)
            {
                return false;
            }

            var userChagnedFingeprints = Laguna.Config(c => c.Settings.Voice.UserChangedGainControlDeviceFingerprints);

            return userChagnedFingeprints != null && userChagnedFingeprints.Any(i => i == fingerprint);
        }

        private static string GetCurrentRecordingFingerprint()
        {
            AudioDeviceInfo device = AudioManager.Instance.CurrentRecordingDevice;
            return device?.Fingerprint;
        }

        /// <summary>
        /// If the same category is already ringing, the call logs and returns, leaving the existing
        /// loop running. A different category cancels the old loop first, so at most one ringing
        /// loop is tied to the fields at a time.
        /// </summary>
        public void StartRinging(SoundCategory category, int duration)
        {
            if (ringingCancellationTokenSource != null && ringingCategory.HasValue && ringingCategory.Value == category)
            {
                Logger.Warn("StartRinging called for type that is already ringing. Call at {0}");
                return;
            }
            else if (ringingCancellationTokenSource != null)
            {
                // Since we're switching the category, ensure the old one is canceled.
                ringingCancellationTokenSource.Cancel();
            }

            ringingCategory = category;
            ringingCancellationTokenSource = new CancellationTokenSource();
            // Category and source are stored before the loop starts, so StopRinging can match and
            // cancel it immediately.
            TaskEx.Repeat(0, duration, ringingCancellationTokenSource.Token, _ => Laguna.Sounds.PlaySound(category));
        }

        /// <summary>
        /// Stops only when the category matches the active one; a mismatched stop is logged and
        /// leaves the current ringing untouched, so one caller cannot silence another's ring.
        /// </summary>
        public void StopRinging(SoundCategory category)
        {
            if (ringingCancellationTokenSource == null)
            {
                Logger.Info("StopRinging called but we aren't actively ringing.");
                return;
            }

            if (!ringingCategory.HasValue || ringingCategory.Value != category)
            {
                Logger.Warn("StopRinging called for type that does not match active ringing type.");
                return;
            }

            // Cancel first, then clear both fields together, so the next StartRinging sees a clean
            // state whatever category it asks for.
            ringingCancellationTokenSource.Cancel();
            ringingCancellationTokenSource = null;
            ringingCategory = null;
        }

        public void SetForcePushToTalk(bool enable)
        {
            VoiceManager.Instance.ForcePushToTalk = enable;
        }

        public void RaiseCallWindowClicked()
        {
            // Uses the plain EventHandler with EventArgs.Empty because no data accompanies the
            // click.
            EventHandler handler = CallWindowClicked;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
#endregion
    }
}
