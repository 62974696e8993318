/*
 * Request payload with two integer ids, AddonId and FileId, and a Name string.
 */
using Dratavo.Radium.DesktopService.Framework;

namespace Dratavo.Radium.Minecraft.DesktopService
{
	public class CreateMinecraftModpackInstanceRequest : DesktopServiceRequest
	{
		public int AddonId { get; set; }

		public int FileId { get; set; }

		public string Name { get; set; }
	}
}
