/*
 * Holds the result code and text for a repair, both set freely by callers.
 */
namespace Dratavo.Radium.Minecraft.Desktop.Models
{
	public class RepairMinecraftInstanceResult
	{
		#region Properties

		public RepairMinecraftInstanceResultCode ResultCode { get; set; }

		public string ResultText { get; set; }

		#endregion Properties
	}
}
