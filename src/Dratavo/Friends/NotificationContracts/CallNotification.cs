using System;
using Dratavo.Friends.Enums;
using Dratavo.SocketMessages;

namespace Dratavo.Friends.NotificationContracts
{
    /// <summary>
    /// A notification describing a call.
    /// </summary>
    [ServiceContract(ServiceContractDirection.ServiceOutput | ServiceContractDirection.ServiceInput)]
    public class CallNotification : Contract<CallNotification>
    {
        /// <summary>
        /// Host Name.
        /// </summary>
        public string HostName { get; set; }

        /// <summary>
        /// Host IP Address.
        /// </summary>
        public string IpAddress { get; set; }

        /// <summary>
        /// Current Access token.
        /// </summary>
        public long AccessToken { get; set; }

        /// <summary>
        /// Host's unique ID.
        /// </summary>
        public int HostID { get; set; }

        /// <summary>
        /// Region Name.
        /// </summary>
        public string RegionName { get; set; }

        /// <summary>
        /// The invite URL of the call.
        /// </summary>
        public string InviteUrl { get; set; }

        /// <summary>
        /// The invite code of the call.
        /// </summary>
        public string InviteCode { get; set; }

        /// <summary>
        /// Call type.
        /// </summary>
        public CallType CallType { get; set; }

        /// <summary>
        /// The call's ID.
        /// </summary>
        public string CallID { get; set; }

        /// <summary>
        /// Conversation unique ID.
        /// </summary>
        public string ConversationID { get; set; }

        /// <summary>
        /// Call Creator's unique ID.
        /// </summary>
        public int CreatorID { get; set; }

        /// <summary>
        /// Call Creator's name.
        /// </summary>
        public string CreatorName { get; set; }

        /// <summary>
        /// The ID of the game.
        /// </summary>
        public int? GameID { get; set; }

        /// <summary>
        /// The automatch key.
        /// </summary>
        public long? AutoMatchKey { get; set; }

        /// <summary>
        /// Timestamp of the call (events).
        /// </summary>
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Sender's user ID.
        /// </summary>
        public int SenderID { get; set; }

        /// <summary>
        /// Sender's name.
        /// </summary>
        public string SenderName { get; set; }

        /// <summary>
        /// Whether the client should force joining the call.
        /// </summary>
        public bool ForceJoin { get; set; }

        /// <summary>
        /// Call mode.
        /// </summary>
        public CallMode Mode { get; set; }
    }
}
