using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Dratavo.Domain.Games;

namespace Dratavo.Platform.Adapter.Games
{
    /// <summary>
    /// Picks, of a game's files from the server, those of the platform the agent runs on: the
    /// generic ones, and on macOS the OSX ones, elsewhere the Windows ones of the system's bitness.
    /// </summary>
    public static class PlatformGameFilesResolver
    {
        public static IEnumerable<GameFile> Resolve(Dratavo.Server.Contract.Games.Game game)
        {
            var platforms = RuntimeInformation.IsOSPlatform(OSPlatform.OSX)
                ? new[] { GamePlatformType.Generic, GamePlatformType.OSX }
                : new[] { GamePlatformType.Generic, GamePlatformType.Windows, Environment.Is64BitOperatingSystem ? GamePlatformType.Windows64 : GamePlatformType.Windows32 };

            return (game?.GameFiles ?? new List<GameFile>()).Where(file => platforms.Contains(file.PlatformType)).ToList();
        }
    }
}
