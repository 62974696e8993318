/*
 * Finds candidate Minecraft Dungeons game paths for the launcher install.
 */
using System.Collections.Generic;

namespace Dratavo.Radium.Games.Adapters.MinecraftDungeons
{
    public interface IMinecraftDungeonsLauncherGamePathFinder
    {
        IEnumerable<string> Find();
    }
}
