/*
 * Request payload giving an instance GUID, an integer FileId and a CreateAsNewInstance flag, false
 * by default.
 */
using Dratavo.Radium.DesktopService.Framework;

namespace Dratavo.Radium.Minecraft.DesktopService
{
	public class UpdateMinecraftModpackInstanceRequest : DesktopServiceRequest
	{
		public string MinecraftInstanceGuid { get; set; }

		public int FileId { get; set; }

		public bool CreateAsNewInstance { get; set; }
	}
}
