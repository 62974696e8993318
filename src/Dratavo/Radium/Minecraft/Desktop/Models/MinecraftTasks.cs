/*
 * Result codes for instance create and delete: success, error, cancel.
 */
namespace Dratavo.Radium.Minecraft.Desktop.Models
{
	public enum CreateMinecraftInstanceResultCode
	{
		Success,
		Error,
		Cancel
	}

	public enum DeleteMinecraftInstanceResultCode
	{
		Success,
		Error,
		Cancel
	}
}
