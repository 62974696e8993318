/*
 * Response payload with a single IsValid flag, which reads false unless a handler sets it.
 */
using Dratavo.Radium.DesktopService.Framework;

namespace Dratavo.Radium.Minecraft.DesktopService
{
	public class IsValidMinecraftLocationResponse : DesktopServiceResponse
	{
		public bool IsValid { get; set; }

		public IsValidMinecraftLocationResponse()
		{
		}
	}
} //end namespace Dratavo.Radium.Minecraft.DesktopService
