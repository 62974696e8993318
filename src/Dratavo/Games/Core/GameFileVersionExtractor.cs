using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Instance;

namespace Dratavo.Games.Core
{
    /// <summary>
    /// Takes the file version of the first of the game's executables (its game files of type
    /// Game) that is in the install folder and has one.
    /// </summary>
    public class GameFileVersionExtractor : IGameFileVersionExtractor
    {
        public string GetGameVersion(IDomainGameInstance gameInstance)
        {
            if (gameInstance == null) throw new ArgumentNullException(nameof(gameInstance));

            var gameFiles = gameInstance.Game?.GameFiles?.Where(f => f.FileType == GameFileType.Game) ?? Enumerable.Empty<GameFile>();
            foreach (GameFile gameFile in gameFiles)
            {
                string path = Path.Combine(gameInstance.InstallPath, gameFile.FileName);
                if (!File.Exists(path)) continue;

                string version = FileVersionInfo.GetVersionInfo(path).FileVersion;
                if (!string.IsNullOrWhiteSpace(version)) return version.Trim();
            }

            throw new FileNotFoundException($"No versioned game file found in {gameInstance.InstallPath}");
        }
    }
}
