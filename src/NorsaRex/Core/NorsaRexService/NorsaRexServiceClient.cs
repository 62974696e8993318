/*
 * WCF client proxy for INorsaRexService. Each operation hands its arguments unchanged to
 * ClientBase.Channel and returns the service's reply, so all validation, session logic and faults
 * come from the service. Calls are synchronous and block until the reply or a timeout. The
 * constructors choose where the endpoint comes from: application config by contract or by name,
 * config with its address overridden, or a binding and address built in code. As with any
 * ClientBase, a client whose channel has faulted cannot be reused, and a new instance is needed.
 */
#pragma warning disable 1591

namespace NorsaRex.Core.NorsaRexService {

    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class NorsaRexServiceClient : global::System.ServiceModel.ClientBase<INorsaRexService>, INorsaRexService {
        
        /// <summary>
        /// Uses the single client endpoint configured for INorsaRexService. ClientBase throws
        /// if the config has none, or more than one, for this contract.
        /// </summary>
        public NorsaRexServiceClient() {
        }
        
        /// <summary>
        /// Looks up the client endpoint element with this name in config, so several endpoints for
        /// the same contract can coexist.
        /// </summary>
        public NorsaRexServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        /// <summary>
        /// Takes binding and behaviors from the named config entry but sends to remoteAddress,
        /// which is parsed as a URI; a malformed string throws here rather than at the first call.
        /// </summary>
        public NorsaRexServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        /// <summary>
        /// Same as the string overload, with the address already parsed.
        /// </summary>
        public NorsaRexServiceClient(string endpointConfigurationName, global::System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        /// <summary>
        /// Needs no config entry at all: binding and address come entirely from the caller.
        /// </summary>
        public NorsaRexServiceClient(global::System.ServiceModel.Channels.Binding binding, global::System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        /// <summary>
        /// A null gameID or userID is sent as nil; the client fills in nothing.
        /// </summary>
        public CreateVoiceSessionResponse CreateVoiceSession(string userDisplayName, System.Nullable<int> gameID, System.Nullable<int> userID, bool destroyExistingSession, System.Version clientVersion) {
            return base.Channel.CreateVoiceSession(userDisplayName, gameID, userID, destroyExistingSession, clientVersion);
        }
        
        public CreateVoiceSessionResponse GroupVoiceSession(string apiKey, System.Net.IPAddress ipAddress, System.Version clientVersion, int userID, string groupName, System.Guid groupID, bool forceNewSession) {
            return base.Channel.GroupVoiceSession(apiKey, ipAddress, clientVersion, userID, groupName, groupID, forceNewSession);
        }
        
        public CreateVoiceSessionResponse FriendVoiceSession(string apiKey, System.Net.IPAddress ipAddress, System.Version clientVersion, int userID, string username, int friendID, bool forceNewSession) {
            return base.Channel.FriendVoiceSession(apiKey, ipAddress, clientVersion, userID, username, friendID, forceNewSession);
        }
        
        public UnlockVoiceSessionResponse UnlockVoiceSession(string apiKey, System.Net.IPAddress ipAddress, string sessionCode, int userID) {
            return base.Channel.UnlockVoiceSession(apiKey, ipAddress, sessionCode, userID);
        }
        
        /// <summary>
        /// The users to kick are sent as one array in a single call, with no per-user round trips.
        /// </summary>
        public KickUsersFromGroupCallResponse KickUsersFromGroupCall(string apiKey, System.Net.IPAddress address, System.Guid groupID, int kickerID, int[] usersToKick) {
            return base.Channel.KickUsersFromGroupCall(apiKey, address, groupID, kickerID, usersToKick);
        }
        
        /// <summary>
        /// Takes the same apiKey, caller address, session code and user id as UnlockVoiceSession,
        /// plus the users to add.
        /// </summary>
        public BasicVoiceServiceResponse AddPendingVoiceUsers(string apiKey, System.Net.IPAddress ipAddress, string sessionCode, int userID, PendingUserRequest[] pendingUsers) {
            return base.Channel.AddPendingVoiceUsers(apiKey, ipAddress, sessionCode, userID, pendingUsers);
        }
        
        public FindVoiceSessionResponse FindVoiceSession(string apiKey, string inviteCode) {
            return base.Channel.FindVoiceSession(apiKey, inviteCode);
        }
        
        public RegisterVoiceHostResponse RegisterVoiceHost(string apiKey, string externalID, string hostName, System.Version version) {
            return base.Channel.RegisterVoiceHost(apiKey, externalID, hostName, version);
        }
        
        public ShutdownHostResponse ShutdownVoiceHost(string apiKey, string externalID) {
            return base.Channel.ShutdownVoiceHost(apiKey, externalID);
        }
        
        /// <summary>
        /// Returns only the bool reported by the service; no details of a failed upload come back
        /// through this call.
        /// </summary>
        public bool UploadLogData(LogDataPayload payload) {
            return base.Channel.UploadLogData(payload);
        }
        
        public string HealthCheck() {
            return base.Channel.HealthCheck();
        }
        
        public CreateVoiceSessionResponse CreateVoiceSessionOnHost(string apiKey, string userDisplayName, int userID, int hostID) {
            return base.Channel.CreateVoiceSessionOnHost(apiKey, userDisplayName, userID, hostID);
        }
        
        public bool PruneHandshakes(string apiKey) {
            return base.Channel.PruneHandshakes(apiKey);
        }
        
        public bool PruneInstances(string apiKey) {
            return base.Channel.PruneInstances(apiKey);
        }
        
        public GetVoiceSessionResponse GetVoiceSession(string inviteCode, System.Version clientVersion) {
            return base.Channel.GetVoiceSession(inviteCode, clientVersion);
        }
        
        public ReportGameSessionsResponse ReportGameSessions(GameSessionMetric[] metrics) {
            return base.Channel.ReportGameSessions(metrics);
        }
        
        /// <summary>
        /// The same long autoMatchKey is the parameter of this call, both handshake overloads and
        /// DeclineAutoMatch, so a caller passes one key through that whole sequence.
        /// </summary>
        public AutoMatchVoiceSessionResponse AutoMatchVoiceSession(string userDisplayName, System.Nullable<int> gameID, System.Version clientVersion, long autoMatchKey) {
            return base.Channel.AutoMatchVoiceSession(userDisplayName, gameID, clientVersion, autoMatchKey);
        }
        
        /// <summary>
        /// attempt is passed straight through; this client does not count or limit retries, so the
        /// caller must track the attempt number.
        /// </summary>
        public AutoMatchHandshakeResponse AutoMatchHandshake(int attempt, long autoMatchKey) {
            return base.Channel.AutoMatchHandshake(attempt, autoMatchKey);
        }
        
        public AutoMatchHandshakeResponse AutoMatchHandshakeByDisplayName(int attempt, long autoMatchKey, string displayName, System.Nullable<int> gameID) {
            return base.Channel.AutoMatchHandshakeByDisplayName(attempt, autoMatchKey, displayName, gameID);
        }
        
        /// <summary>
        /// The outcome comes back as the Status of the returned DeclineAutoMatchResponse.
        /// </summary>
        public DeclineAutoMatchResponse DeclineAutoMatch(long autoMatchKey) {
            return base.Channel.DeclineAutoMatch(autoMatchKey);
        }
        
        /// <summary>
        /// The session is identified by a string here, whereas the group calls take a System.Guid.
        /// </summary>
        public BasicVoiceServiceResponse ReportGameState(string sessionGuid, int gameID) {
            return base.Channel.ReportGameState(sessionGuid, gameID);
        }
        
        public string TestDatabaseModels() {
            return base.Channel.TestDatabaseModels();
        }
        
        /// <summary>
        /// Takes the address as a string, while the other operations take System.Net.IPAddress.
        /// </summary>
        public string TestIPAddress(string ipAddress) {
            return base.Channel.TestIPAddress(ipAddress);
        }
    }
}

#pragma warning restore 1591
