using System.CodeDom.Compiler;
using Newtonsoft.Json;
using Dratavo.Domain.ModSync;

namespace Dratavo.Server.Contract.ModSync 
{
    public class CreateSyncGroupResult
    {
        [JsonProperty("instanceId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int InstanceId { get; set; }

        [JsonProperty("status", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public CreateSyncGroupStatus Status { get; set; }
    }

    [GeneratedCode("NJsonSchema", "9.13.17.0 (Newtonsoft.Json v11.0.0.0)")]
    public class SyncedAddon
    {
        [JsonProperty("addonId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int AddonId { get; set; }

        [JsonProperty("fileId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int FileId { get; set; }
    }

    [GeneratedCode("NJsonSchema", "9.13.17.0 (Newtonsoft.Json v11.0.0.0)")]
    public class SyncedComputer
    {
        [JsonProperty("computerId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int ComputerId { get; set; }

        [JsonProperty("computerName", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string ComputerName { get; set; }

        [JsonProperty("instanceGuid", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string InstanceGuid { get; set; }

        [JsonProperty("instanceLabel", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string InstanceLabel { get; set; }
		
		public string DisplayLabel => $"{ComputerName} - {InstanceLabel}";
    }

    [GeneratedCode("NJsonSchema", "9.13.17.0 (Newtonsoft.Json v11.0.0.0)")]
    public class SyncedGameInstance
    {
        [JsonProperty("instanceId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int InstanceId { get; set; }

        [JsonProperty("instanceName", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string InstanceName { get; set; }

		[JsonProperty("lastBackupFingerprint", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public long LastBackupFingerprint { get; set; }

		[JsonProperty("lastBackupScreenWidth", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public long LastBackupScreenWidth { get; set; }
        
		[JsonProperty("lastBackupScreenHeight", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public long LastBackupScreenHeight { get; set; }

        [JsonProperty("lastBackupDate", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public System.DateTime LastBackupDate { get; set; }

        [JsonProperty("gameId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int GameId { get; set; }

        [JsonProperty("computers", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public System.Collections.Generic.List<SyncedComputer> Computers { get; set; }

        [JsonProperty("addons", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public System.Collections.Generic.List<SyncedAddon> Addons { get; set; }
    }

    [GeneratedCode("NJsonSchema", "9.13.17.0 (Newtonsoft.Json v11.0.0.0)")]
    public class SyncTransaction
    {
        [JsonProperty("type", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public SyncTransactionType Type { get; set; }

        [JsonProperty("addonId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int AddonId { get; set; }

        [JsonProperty("fileId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int FileId { get; set; }
		
        public SyncTransaction(SyncTransactionType type, int addonID, int fileID)
        {
	        this.Type = type;
	        this.AddonId = addonID;
	        this.FileId = fileID;
        }
    }
}
