/*
 * Request payload whose GUID serializes as minecraftInstanceGuid through Newtonsoft.Json and is
 * omitted entirely from the JSON when null.
 */
using Dratavo.Radium.DesktopService.Framework;
using Newtonsoft.Json;

namespace Dratavo.Radium.Minecraft.DesktopService
{
	public class GetMinecraftInstanceCrashlogRequest : DesktopServiceRequest
	{
		[JsonProperty("minecraftInstanceGuid", NullValueHandling = NullValueHandling.Ignore)]
		public string MinecraftInstanceGuid { get; set; }
	}
} //end namespace Dratavo.Radium.Minecraft.DesktopService
