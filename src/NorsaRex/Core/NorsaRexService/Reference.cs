namespace NorsaRex.Core.NorsaRexService {
    using System.Runtime.Serialization;
    using System;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="LogDataPayloadType", Namespace="http://schemas.datacontract.org/2004/07/NorsaRex.Service.ServiceModels")]
    public enum LogDataPayloadType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Legacy = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        VoiceHost = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        VoiceService = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        FriendHost = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        FriendService = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        FriendWorker = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        FriendsGroupService = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        FriendsJobService = 7,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ShutdownHostStatus", Namespace="http://schemas.datacontract.org/2004/07/NorsaRex.Service.Responses")]
    public enum ShutdownHostStatus : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Successful = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Forbidden = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Failed = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Error = 4,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="RegisterVoiceHostStatus", Namespace="http://schemas.datacontract.org/2004/07/NorsaRex.Service.Responses")]
    public enum RegisterVoiceHostStatus : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Successful = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Error = 2,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="KickUsersFromGroupCallStatus", Namespace="http://schemas.datacontract.org/2004/07/NorsaRex.Service.Responses")]
    public enum KickUsersFromGroupCallStatus : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Error = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Forbidden = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NotFound = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Successful = 3,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="UnlockVoiceSessionStatus", Namespace="http://schemas.datacontract.org/2004/07/NorsaRex.Service.Responses")]
    public enum UnlockVoiceSessionStatus : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Error = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NotFound = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Forbidden = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Successful = 3,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="NorsaRexService.INorsaRexService")]
    public interface INorsaRexService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INorsaRexService/CreateVoiceSession", ReplyAction="http://tempuri.org/INorsaRexService/CreateVoiceSessionResponse")]
        NorsaRex.Core.NorsaRexService.CreateVoiceSessionResponse CreateVoiceSession(string userDisplayName, System.Nullable<int> gameID, System.Nullable<int> userID, bool destroyExistingSession, System.Version clientVersion);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INorsaRexService/GroupVoiceSession", ReplyAction="http://tempuri.org/INorsaRexService/GroupVoiceSessionResponse")]
        NorsaRex.Core.NorsaRexService.CreateVoiceSessionResponse GroupVoiceSession(string apiKey, System.Net.IPAddress ipAddress, System.Version clientVersion, int userID, string groupName, System.Guid groupID, bool forceNewSession);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INorsaRexService/FriendVoiceSession", ReplyAction="http://tempuri.org/INorsaRexService/FriendVoiceSessionResponse")]
        NorsaRex.Core.NorsaRexService.CreateVoiceSessionResponse FriendVoiceSession(string apiKey, System.Net.IPAddress ipAddress, System.Version clientVersion, int userID, string username, int friendID, bool forceNewSession);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INorsaRexService/UnlockVoiceSession", ReplyAction="http://tempuri.org/INorsaRexService/UnlockVoiceSessionResponse")]
        NorsaRex.Core.NorsaRexService.UnlockVoiceSessionResponse UnlockVoiceSession(string apiKey, System.Net.IPAddress ipAddress, string sessionCode, int userID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INorsaRexService/KickUsersFromGroupCall", ReplyAction="http://tempuri.org/INorsaRexService/KickUsersFromGroupCallResponse")]
        NorsaRex.Core.NorsaRexService.KickUsersFromGroupCallResponse KickUsersFromGroupCall(string apiKey, System.Net.IPAddress address, System.Guid groupID, int kickerID, int[] usersToKick);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INorsaRexService/AddPendingVoiceUsers", ReplyAction="http://tempuri.org/INorsaRexService/AddPendingVoiceUsersResponse")]
        NorsaRex.Core.NorsaRexService.BasicVoiceServiceResponse AddPendingVoiceUsers(string apiKey, System.Net.IPAddress ipAddress, string sessionCode, int userID, NorsaRex.Core.NorsaRexService.PendingUserRequest[] pendingUsers);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INorsaRexService/FindVoiceSession", ReplyAction="http://tempuri.org/INorsaRexService/FindVoiceSessionResponse")]
        NorsaRex.Core.NorsaRexService.FindVoiceSessionResponse FindVoiceSession(string apiKey, string inviteCode);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INorsaRexService/RegisterVoiceHost", ReplyAction="http://tempuri.org/INorsaRexService/RegisterVoiceHostResponse")]
        NorsaRex.Core.NorsaRexService.RegisterVoiceHostResponse RegisterVoiceHost(string apiKey, string externalID, string hostName, System.Version version);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INorsaRexService/ShutdownVoiceHost", ReplyAction="http://tempuri.org/INorsaRexService/ShutdownVoiceHostResponse")]
        NorsaRex.Core.NorsaRexService.ShutdownHostResponse ShutdownVoiceHost(string apiKey, string externalID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INorsaRexService/UploadLogData", ReplyAction="http://tempuri.org/INorsaRexService/UploadLogDataResponse")]
        bool UploadLogData(NorsaRex.Core.NorsaRexService.LogDataPayload payload);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INorsaRexService/HealthCheck", ReplyAction="http://tempuri.org/INorsaRexService/HealthCheckResponse")]
        string HealthCheck();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INorsaRexService/CreateVoiceSessionOnHost", ReplyAction="http://tempuri.org/INorsaRexService/CreateVoiceSessionOnHostResponse")]
        NorsaRex.Core.NorsaRexService.CreateVoiceSessionResponse CreateVoiceSessionOnHost(string apiKey, string userDisplayName, int userID, int hostID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INorsaRexService/PruneHandshakes", ReplyAction="http://tempuri.org/INorsaRexService/PruneHandshakesResponse")]
        bool PruneHandshakes(string apiKey);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INorsaRexService/PruneInstances", ReplyAction="http://tempuri.org/INorsaRexService/PruneInstancesResponse")]
        bool PruneInstances(string apiKey);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INorsaRexService/GetVoiceSession", ReplyAction="http://tempuri.org/INorsaRexService/GetVoiceSessionResponse")]
        NorsaRex.Core.NorsaRexService.GetVoiceSessionResponse GetVoiceSession(string inviteCode, System.Version clientVersion);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INorsaRexService/ReportGameSessions", ReplyAction="http://tempuri.org/INorsaRexService/ReportGameSessionsResponse")]
        NorsaRex.Core.NorsaRexService.ReportGameSessionsResponse ReportGameSessions(NorsaRex.Core.NorsaRexService.GameSessionMetric[] metrics);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INorsaRexService/AutoMatchVoiceSession", ReplyAction="http://tempuri.org/INorsaRexService/AutoMatchVoiceSessionResponse")]
        NorsaRex.Core.NorsaRexService.AutoMatchVoiceSessionResponse AutoMatchVoiceSession(string userDisplayName, System.Nullable<int> gameID, System.Version clientVersion, long autoMatchKey);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INorsaRexService/AutoMatchHandshake", ReplyAction="http://tempuri.org/INorsaRexService/AutoMatchHandshakeResponse")]
        NorsaRex.Core.NorsaRexService.AutoMatchHandshakeResponse AutoMatchHandshake(int attempt, long autoMatchKey);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INorsaRexService/AutoMatchHandshakeByDisplayName", ReplyAction="http://tempuri.org/INorsaRexService/AutoMatchHandshakeByDisplayNameResponse")]
        NorsaRex.Core.NorsaRexService.AutoMatchHandshakeResponse AutoMatchHandshakeByDisplayName(int attempt, long autoMatchKey, string displayName, System.Nullable<int> gameID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INorsaRexService/DeclineAutoMatch", ReplyAction="http://tempuri.org/INorsaRexService/DeclineAutoMatchResponse")]
        NorsaRex.Core.NorsaRexService.DeclineAutoMatchResponse DeclineAutoMatch(long autoMatchKey);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INorsaRexService/ReportGameState", ReplyAction="http://tempuri.org/INorsaRexService/ReportGameStateResponse")]
        NorsaRex.Core.NorsaRexService.BasicVoiceServiceResponse ReportGameState(string sessionGuid, int gameID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INorsaRexService/TestDatabaseModels", ReplyAction="http://tempuri.org/INorsaRexService/TestDatabaseModelsResponse")]
        string TestDatabaseModels();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INorsaRexService/TestIPAddress", ReplyAction="http://tempuri.org/INorsaRexService/TestIPAddressResponse")]
        string TestIPAddress(string ipAddress);
    }
}
