/*
 * Request bodies keyed by InstanceId: one sends a full list of addon and file id pairs, the other
 * a list of SyncTransaction changes.
 */
using System.Collections.Generic;
using Dratavo.Server.Contract.ModSync;
using Newtonsoft.Json;

namespace Dratavo.Server.Contract {
	public class SaveSyncSnapshotContract {
		[JsonProperty("instanceId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public int InstanceId { get; set; }
		
		[JsonProperty("addons", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public List<SyncedAddon> Addons { get; set; }
	}

	public class SaveSyncTransactionsContract {
		[JsonProperty("instanceId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public int InstanceId { get; set; }
		
		/// <summary>
		/// SyncTransaction has no parameterless constructor, so Newtonsoft.Json builds each entry
		/// through its three-argument constructor, matching parameters to the type, addonId and
		/// fileId keys by name.
		/// </summary>
		[JsonProperty("transactions", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public List<SyncTransaction> Transactions { get; set; }
	}
}
