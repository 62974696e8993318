/*
 * Request payload serialized by Newtonsoft.Json under camelCase names; a null instance GUID is
 * left out of the JSON, while the non-nullable DeleteBackups is always written.
 */
using Newtonsoft.Json;
using Dratavo.Radium.DesktopService.Framework;

namespace Dratavo.Radium.Minecraft.DesktopService
{
	public class DeleteMinecraftInstanceRequest : DesktopServiceRequest
	{
		[JsonProperty("minecraftInstanceGuid", NullValueHandling = NullValueHandling.Ignore)]
		public string MinecraftInstanceGuid { get; set; }

		[JsonProperty("deleteBackups", NullValueHandling = NullValueHandling.Ignore)]
		public bool DeleteBackups { get; set; }
	}
}
