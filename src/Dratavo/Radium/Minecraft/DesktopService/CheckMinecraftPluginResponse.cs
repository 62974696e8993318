/*
 * Response payload with one boolean flag; IsAvailable reads false until a handler sets it.
 */
using Dratavo.Radium.DesktopService.Framework;

namespace Dratavo.Radium.Minecraft.DesktopService
{
	public class CheckMinecraftPluginResponse : DesktopServiceResponse
	{
		public bool IsAvailable { get; set; }

		public CheckMinecraftPluginResponse()
		{
		}
	}
} //end namespace Dratavo.Radium.Minecraft.DesktopService
