/*
 * Response holding the installed Java data in one MinecraftJavaInfoModel, not an array; the empty
 * constructor leaves that property null until it is assigned.
 */
using Dratavo.Radium.DesktopService.Framework;
using Dratavo.Radium.Minecraft.DesktopService.Models;

namespace Dratavo.Radium.Minecraft.DesktopService
{
	public class GetInstalledJavaVersionsResponse : DesktopServiceResponse
	{
		public MinecraftJavaInfoModel MinecraftJavaVersions { get; set; }

		public GetInstalledJavaVersionsResponse()
		{
		}
	}
} //end namespace Dratavo.Radium.Minecraft.DesktopService
