/*
 * Request body carrying one instance's backup: a long fingerprint, the screen size as ints and the
 * raw file bytes, which SyncedGameInstance reports back with long screen dimensions.
 */
using Newtonsoft.Json;

namespace Dratavo.Server.Contract {
	public class SaveUserBackupContract {
		[JsonProperty("instanceId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public int InstanceId { get; set; }
		
		[JsonProperty("fingerprint", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public long Fingerprint { get; set; }
		
		[JsonProperty("screenWidth", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public int ScreenWidth { get; set; }

		[JsonProperty("screenHeight", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public int ScreenHeight { get; set; }
		
		/// <summary>
		/// Newtonsoft.Json writes a byte array as a base64 string, so every 3 bytes become 4
		/// characters; a null array is left out.
		/// </summary>
		[JsonProperty("fileBytes", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public byte[] FileBytes { get; set; }
	}
}
