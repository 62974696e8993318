using System;
using System.Collections.Generic;
using Dratavo.Domain.Games;

namespace Dratavo.Radium.Games.Adapters.Default
{
    internal partial class DefaultGameLauncher
    {
        /// <summary>
        /// The platforms whose game files run here: Generic everywhere, plus Windows and its
        /// 32-bit (and on a 64-bit system 64-bit) files on Windows, or OSX on macOS.
        /// </summary>
        private GamePlatformType[] GetCurrentPlatformTypes()
        {
            var types = new List<GamePlatformType> { GamePlatformType.Generic };
            if (_platformResolver.IsWindows())
            {
                types.Add(GamePlatformType.Windows);
                types.Add(GamePlatformType.Windows32);
                if (Environment.Is64BitOperatingSystem)
                {
                    types.Add(GamePlatformType.Windows64);
                }
            }
            else if (_platformResolver.IsMacOS())
            {
                types.Add(GamePlatformType.OSX);
            }
            return types.ToArray();
        }
    }
}
