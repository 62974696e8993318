/*
 * Defines the duplex WCF contract between the overlay client and its host. A client calls Register
 * first, which opens the session, then sends one-way reports: debug messages, commands, file
 * system, auto-match and champion select events, friends lists and errors. It ends with
 * Disconnect. The host answers over IOverlayServiceCallback by raising named events, and the
 * method it picks fixes the payload type. The data contract structs carry these payloads across
 * the channel.
 */
namespace Dratavo.Radium.Overlay.Networking
{
    using System.ServiceModel;

    #region Service Contracts

    /// <summary>
    /// SessionMode.Required ties all calls from one client to one session-bound channel, and the
    /// callback contract reaches that same client.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IOverlayServiceCallback), SessionMode = SessionMode.Required)]
    public interface IOverlayService
    {
        /// <summary>
        /// Register is the only two-way operation here, so it is the one call where the client
        /// waits for a result. IsInitiating keeps its default of true, so Register can open the
        /// session.
        /// </summary>
        [OperationContract]
        RegisterResponse Register(int id, string name, bool is64bit, string gameName);

        /// <summary>
        /// One-way calls return once the message is sent. The client gets no reply, and no fault if
        /// the host fails to handle it.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void DebugMessage(int processId, string message);
        
        /// <summary>
        /// IsInitiating = false means Disconnect cannot be the first call on a channel, so it must
        /// follow an initiating call such as Register. IsTerminating = true ends the session after
        /// it is handled.
        /// </summary>
        [OperationContract(IsInitiating = false, IsTerminating = true, IsOneWay = true)]
        void Disconnect();
        
        [OperationContract(IsOneWay = true)]
         void RequestEvent(int processId, string command);
        
        [OperationContract(IsOneWay = true)]
         void SendCommand(int processId, string command, string value);
        
        [OperationContract(IsOneWay = true)]
         void SendFileSystemEvent(int processId, InternalFileSystemEventData arg);
        
        [OperationContract(IsOneWay = true)]
         void SendAutoMatchEvent(int processId, AutoMatchArgs arg);
        
        [OperationContract(IsOneWay = true)]
         void SendChampionSelectEvent(int processId, ChampionSelectEventData arg);
        
        /// <summary>
        /// gameID is a long here but an int in SendGameFriendsList.
        /// </summary>
        [OperationContract(IsOneWay = true)]
         void AutoMatchUserResponse(int processId, long gameID, AutoMatchResponseChoice userChoice);
        
        [OperationContract(IsOneWay = true)]
         void SendGameFriendsList(int processId, int gameID, GameFriendsList friendsList);
        
        [OperationContract(IsOneWay = true)]
         void SendError(int processId, string errorType, string message);
        
        [OperationContract(IsOneWay = true)]
         void SendUserCommand(int processId, string command, int userId, string value);
    }

    /// <summary>
    /// This interface has no ServiceContract attribute of its own; it becomes a contract through
    /// CallbackContract on IOverlayService. Each of its operations is one-way, so the host does not
    /// wait for a reply.
    /// </summary>
    public interface IOverlayServiceCallback
    {
        [OperationContract(IsOneWay = true, IsTerminating = true)]
        void Disconnect();
        
        [OperationContract(IsOneWay = true)]
        void TriggerAutoMatchEvent(string eventName, AutoMatchData arg);
        
        /// <summary>
        /// The methods from here to TriggerBoolEvent share one pattern: the name says what
        /// happened, and the method fixes the payload type. TriggerSingleEvent carries no payload,
        /// while TriggerEventArray carries an array of users.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void TriggerEvent(string eventName, VoiceUserEventData arg);
        
        [OperationContract(IsOneWay = true)]
        void TriggerEventArray(string eventName, VoiceUserEventData[] arg);
        
        [OperationContract(IsOneWay = true)]
        void TriggerSingleEvent(string eventName);
        
        [OperationContract(IsOneWay = true)]
        void TriggerStringEvent(string eventName, string arg);
        
        [OperationContract(IsOneWay = true)]
        void TriggerStringArrayEvent(string eventName, string[] arg);
        
        [OperationContract(IsOneWay = true)]
        void TriggerRectEvent(string eventName, GameCommands.RectData rect);
        
        [OperationContract(IsOneWay = true)]
        void TriggerFloatEvent(string eventName, float value);
        
        [OperationContract(IsOneWay = true)]
        void TriggerBoolEvent(string eventName, bool value);
    }
    #endregion

    #region Service Data Types

    /// <summary>
    /// ChangeType is the flags enum System.IO.WatcherChangeTypes, so one value can hold more than
    /// one kind of change.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute()]
    public struct InternalFileSystemEventData
    {
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public System.IO.WatcherChangeTypes ChangeType;
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string FullPath;
    }

    /// <summary>
    /// As a struct, any member missing from a message arrives at its default: null strings, false
    /// flags and a Volume of 0.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute()]
    public struct VoiceUserEventData
    {
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int Id;
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string DisplayName;
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string AvatarUrl;
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string InGameName;
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string InGameRegion;
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsMuted;
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsTalking;
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public float Volume;
    }

    /// <summary>
    /// Each handler below takes the same parameter types as one service operation, for example
    /// OnOverlayErrorHandler and SendError. OnClientConnectHandler instead pairs a game name with
    /// the RegisterResponse that Register returns.
    /// </summary>
    public delegate void OnAutoMatchHandler(int processId, AutoMatchArgs arg);

    public delegate void OnAutoMatchUserResponseHandler(int processId, long sessionId, AutoMatchResponseChoice userChoice);

    public delegate void OnClientConnectHandler(string gameName, RegisterResponse response);

    public delegate void OnClientMessageHandler(int processId, string message);

    public delegate void OnCommandEventHandler(int processId, string command, string value);

    public delegate void OnFileSystemEventHandler(int processId, InternalFileSystemEventData arg);

    public delegate void OnOverlayErrorHandler(int processId, string errorType, string message);

    public delegate void OnUserCommandEventHandler(int processId, string command, int userId, string value);

    /// <summary>
    /// Data members are matched by name on the wire, so renaming one changes the contract for both
    /// sides.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute()]
    public struct PlayerEventData
    {
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string SummonerInternalName;
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string SummonerName;
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int TeamId;
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int VoterRating;
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsBot;
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public long SummonerId;
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public long AccountId;
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int ChampionId;
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int SelectedSkinIndex;
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int Spell1Id;
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int Spell2Id;
    }

    public delegate void ResolutionChangeHandler(int width, int height);

    #endregion
}
