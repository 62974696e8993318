/*
 * Lists the available launcher types.
 */
using System.Collections.Generic;

namespace Dratavo.Domain.Minecraft.Launcher
{
	public interface IMinecraftLauncherTypesResolver
	{
		IEnumerable<LauncherType> ResolveLauncherTypes();
	}
}
