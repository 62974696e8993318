/*
 * Defines data contract structs for overlay networking: auto-match requests and results, game
 * friends, and champion select events. It also defines enums for auto-match response choices and
 * connection status. Every struct field carries DataMember, so DataContractSerializer reads and
 * writes all of them, and as structs they are copied by value on assignment.
 */
using System;
using System.Collections.Generic;

using System.Runtime.Serialization;


namespace Dratavo.Radium.Overlay.Networking
{
	// ==================================================

	[DataContract]
	public struct AutoMatchArgs
	{
		[DataMember]
		public Int32 GameID;

		[DataMember]
		public Int64 Hash;

		[DataMember]
		public String OriginalString;

		/// <summary>
		/// PlayerCount is an Int32 here, matching the int PlayerCount in AutoMatchData.
		/// </summary>
		[DataMember]
		public Int32 PlayerCount;
	}

	// --------------------------------------------------

	[DataContract]
	public struct AutoMatchData
	{
		[DataMember]
		public string SessionID;

		[DataMember]
		public int PlayerCount;

		[DataMember]
		public bool ShowUnmatched;

		[DataMember]
		public string[] CheckInList;

		[DataMember]
		public bool IsAutomatched;
	}

	// --------------------------------------------------

    public enum AutoMatchResponseChoice {
        /// <summary>
        /// Choices start at 1, so a default 0 AutoMatchResponseChoice matches no member.
        /// </summary>
        Join = 1,
        Create = 2,
        Cancel = 3,
        CancelForever = 4
    };

	public enum ConnectionStatus
    {
        /// <summary>
        /// TimedOut is 0, so an unassigned ConnectionStatus reads as TimedOut rather than
        /// Disconnected.
        /// </summary>
        TimedOut,
        Connected,
        Disconnected,
		HostOffline,
		Error
    }

	// --------------------------------------------------

	[DataContract]
	public struct GameFriend
	{
		[DataMember]
		public string SearchTerm;

		[DataMember]
		public string Name;

		[DataMember]
		public string ID;

		/// <summary>
		/// Groups is declared as IEnumerable&lt;String&gt;, so readers can enumerate the groups but
		/// cannot index them directly.
		/// </summary>
		[DataMember]
		public IEnumerable<String> Groups;
	}

	// --------------------------------------------------

	[DataContract]
	public struct ChampionSelectEventData
	{
		/// <summary>
		/// As struct fields, AllPlayers, BannedChampions and the string members are null until
		/// assigned, so readers must handle null lists.
		/// </summary>
		[DataMember]
		public List<PlayerEventData> AllPlayers;

		[DataMember]
		public int TeamId;

		[DataMember]
		public String PlayerName;

		/// <summary>
		/// GameId is Int64 here while AutoMatchArgs.GameID is Int32, so moving a value from this
		/// field to that one needs a narrowing conversion.
		/// </summary>
		[DataMember]
		public Int64 GameId;

		[DataMember]
		public String GameType;

		[DataMember]
		public String QueueType;

		[DataMember]
		public String GameMode;

		[DataMember]
		public Int32 MapId;

		[DataMember]
		public String RoomName;

		[DataMember]
		public String RoomPassword;

		[DataMember]
		public String RoomCustomName;

		[DataMember]
		public Int32 SpectatorDelay;

		[DataMember]
		public List<Int32> BannedChampions;

		[DataMember]
		public Int32 CurrentPickTeamId;

		[DataMember]
		public String AccountId;

		[DataMember]
		public String Region;
	}

	// ==================================================
}
