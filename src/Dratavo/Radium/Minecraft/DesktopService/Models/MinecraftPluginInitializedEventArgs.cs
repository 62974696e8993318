/*
 * Event argument type with no members beyond those of DesktopPubSubArgs.
 */
using Dratavo.Radium.DesktopService.Framework;

namespace Dratavo.Radium.Minecraft.DesktopService.Models
{
	public class MinecraftPluginInitializedEventArgs : DesktopPubSubArgs
	{
	}
}
