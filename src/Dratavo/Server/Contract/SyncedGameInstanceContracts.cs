/*
 * Request bodies for sync group membership. Creating sends a new instance name and game id with
 * the computer's name, guid and label; joining sends an existing InstanceId with the same three
 * computer fields; leaving sends InstanceId, a numeric ComputerId and the guid. The computer
 * fields match the keys of SyncedComputer, and CreateSyncGroupResult answers with an instance id
 * and a status.
 */
using Newtonsoft.Json;

namespace Dratavo.Server.Contract {
	public class CreateSyncGroupContract {
		[JsonProperty("instanceName", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string InstanceName { get; set; }
		
		[JsonProperty("gameId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public int GameId { get; set; }
		
		[JsonProperty("computerName", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string ComputerName { get; set; }
		
		[JsonProperty("instanceGuid", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string InstanceGuid { get; set; }
		
		/// <summary>
		/// SyncedComputer.DisplayLabel joins ComputerName and InstanceLabel as "name - label"; with
		/// "Desk" and no label it shows "Desk - ".
		/// </summary>
		[JsonProperty("instanceLabel", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string InstanceLabel { get; set; }
	}

	public class JoinSyncGroupContract {
		[JsonProperty("instanceId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public int InstanceId { get; set; }
		
		[JsonProperty("computerName", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string ComputerName { get; set; }
		
		[JsonProperty("instanceGuid", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string InstanceGuid { get; set; }
		
		[JsonProperty("instanceLabel", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string InstanceLabel { get; set; }
	}

	public class LeaveSyncGroupContract {
		[JsonProperty("instanceId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public int InstanceId { get; set; }
		
		/// <summary>
		/// Unlike create and join, which send only a computer name, leaving names the computer by
		/// the numeric id that SyncedComputer carries.
		/// </summary>
		[JsonProperty("computerId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public int ComputerId { get; set; }
		
		[JsonProperty("instanceGuid", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string InstanceGuid { get; set; }
	}
}
