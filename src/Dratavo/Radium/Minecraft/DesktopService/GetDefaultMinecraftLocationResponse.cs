/*
 * Response payload holding one folder path in Folder, null until set; the constructor does
 * nothing.
 */
using Dratavo.Radium.DesktopService.Framework;

namespace Dratavo.Radium.Minecraft.DesktopService
{
	public class GetDefaultMinecraftLocationResponse : DesktopServiceResponse
	{
		public string Folder { get; set; }

		public GetDefaultMinecraftLocationResponse()
		{
		}
	}
} //end namespace Dratavo.Radium.Minecraft.DesktopService
