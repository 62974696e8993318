/*
 * Converts Minecraft game instances into MinecraftInstanceModel contract objects, either one at a
 * time or as a sequence.
 */
using System.Collections.Generic;
using FenlaLia.Contract.Modpack;
using Dratavo.Games.Minecraft;

namespace Dratavo.AppService.Minecraft
{
	public interface IMinecraftInstanceMapper
	{
		IEnumerable<MinecraftInstanceModel> Map(IEnumerable<MinecraftGameInstance> minecraftGameInstances);

		MinecraftInstanceModel Map(MinecraftGameInstance minecraftGameInstance);
	}
}
