/*
 * Pairs a result code with its text for an instance update.
 */
namespace Dratavo.Radium.Minecraft.Desktop.Models
{
	public class UpdateMinecraftInstanceResult
	{
		public UpdateMinecraftInstanceResultCode ResultCode { get; set; }

		public string ResultText { get; set; }
	}
}
