/*
 * Request type with no members; its base class is named by its full namespace.
 */
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.Radium.Minecraft.DesktopService
{
	public class TrimMinecraftBackupsRequest : Dratavo.Radium.DesktopService.Framework.DesktopServiceRequest
	{
	}
}
