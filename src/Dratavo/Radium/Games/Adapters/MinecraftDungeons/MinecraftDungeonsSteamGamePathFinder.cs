/*
 * Turns each Steam game folder into a candidate Minecraft Dungeons path by appending
 * MinecraftDungeons, without checking that it exists; the detector later looks for Dungeons.exe.
 * When Steam reports no folders, the list is empty.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dratavo.Radium.Games.Steam;

namespace Dratavo.Radium.Games.Adapters.MinecraftDungeons
{
    internal class MinecraftDungeonsSteamGamePathFinder : IMinecraftDungeonsSteamGamePathFinder
    {
        private readonly ISteamService _steamService;

        public MinecraftDungeonsSteamGamePathFinder(ISteamService steamService)
        {
            _steamService = steamService;
        }

        public IEnumerable<string> Find()
        {
            var searchPaths = new List<string>();
            var steamGameFolders = _steamService.GetGameFolders();

            searchPaths.AddRange(steamGameFolders.Select(path => Path.Combine(path, "MinecraftDungeons")));

            return searchPaths;
        }
    }
}
