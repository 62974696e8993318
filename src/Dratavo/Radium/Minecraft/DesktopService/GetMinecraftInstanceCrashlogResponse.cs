/*
 * Response payload with one crash log path; NullValueHandling.Include makes a null path appear as
 * an explicit JSON null instead of vanishing.
 */
using Dratavo.Radium.DesktopService.Framework;
using Newtonsoft.Json;

namespace Dratavo.Radium.Minecraft.DesktopService
{
	public class GetMinecraftInstanceCrashlogResponse : DesktopServiceResponse
	{
		[JsonProperty("crashlogFullPath", NullValueHandling = NullValueHandling.Include)]
		public string CrashlogFullPath { get; set; }
	}
} //end namespace Dratavo.Radium.Minecraft.DesktopService
