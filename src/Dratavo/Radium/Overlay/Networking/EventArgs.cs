/*
 * Holds a serializable friends-list snapshot for the current identity and two event argument
 * types: a connection status with an optional exception, and an overlay service callback client.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dratavo.Radium.Overlay.Networking {
    #region DataObjects
    /// <summary>
    /// As a struct, each copy of it is an independent value.
    /// </summary>
    [DataContract]
    public struct GameFriendsList {
        [DataMember]
        public String CurrentIdentitySearchTerm { get; set; }
        [DataMember]
        public String CurrentIdentityName { get; set; }
        [DataMember]
        public String CurrentIdentityAvatar { get; set; }
        [DataMember]
        public String CurrentIdentityRegion { get; set; }
        [DataMember]
        public String CurrentIdentityServer { get; set; }
        /// <summary>
        /// Friends is a field, not a property; DataMember still includes it in serialization.
        /// </summary>
        [DataMember]
        public IEnumerable<GameFriend> Friends;
    }
    #endregion DataObjects

    #region EventArgs
    public class ConnectionArgs : EventArgs {
        public ConnectionStatus ConnectionStatus { get; set; }
        public Exception        Exception        { get; set; }

        /// <summary>
        /// This constructor leaves Exception null; the other one also records the failure.
        /// </summary>
        public ConnectionArgs(ConnectionStatus cs) {
            this.ConnectionStatus = cs;
        }
        public ConnectionArgs(ConnectionStatus cs, Exception exception) {
            this.ConnectionStatus = cs;
            Exception             = exception;
        }
    }

    public class OverlayClientEventArgs : EventArgs {
        /// <summary>
        /// Client is fixed at construction.
        /// </summary>
        public IOverlayServiceCallback Client { get; private set; }
        public OverlayClientEventArgs(IOverlayServiceCallback client) {
            Client = client;
        }
    }
    #endregion EventArgs
}
