/*
 * Request payload carrying the filesystem path of a source zip file.
 */
using Dratavo.Radium.DesktopService.Framework;

namespace Dratavo.Radium.Minecraft.DesktopService
{
	public class ImportMinecraftInstanceRequest : DesktopServiceRequest
	{
		public string SourceZipPath { get; set; }
	}
}
