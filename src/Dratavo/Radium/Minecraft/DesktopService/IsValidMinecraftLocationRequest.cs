/*
 * Request payload holding one target folder path to check; the empty constructor leaves it null.
 */
using Dratavo.Radium.DesktopService.Framework;

namespace Dratavo.Radium.Minecraft.DesktopService
{
	public class IsValidMinecraftLocationRequest : DesktopServiceRequest
	{
		public string TargetFolder { get; set; }

		public IsValidMinecraftLocationRequest()
		{
		}
	}
} //end namespace Dratavo.Radium.Minecraft.DesktopService
