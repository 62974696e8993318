/*
 * Finds candidate Minecraft Dungeons game paths for the Steam install.
 */
using System.Collections.Generic;

namespace Dratavo.Radium.Games.Adapters.MinecraftDungeons
{
    public interface IMinecraftDungeonsSteamGamePathFinder
    {
        IEnumerable<string> Find();
    }
}
