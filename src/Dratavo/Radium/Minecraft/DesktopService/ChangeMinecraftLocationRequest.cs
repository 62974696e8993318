/*
 * Request payload holding one target folder path; the empty public constructor leaves TargetFolder
 * null until it is set.
 */
using Dratavo.Radium.DesktopService.Framework;

namespace Dratavo.Radium.Minecraft.DesktopService
{
	public class ChangeMinecraftLocationRequest : DesktopServiceRequest
	{
		public string TargetFolder { get; set; }

		public ChangeMinecraftLocationRequest()
		{
		}
	}
} //end namespace Dratavo.Radium.Minecraft.DesktopService
