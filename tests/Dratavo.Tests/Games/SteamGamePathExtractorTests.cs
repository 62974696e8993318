/*
 * Checks that SteamGamePathExtractor keeps a path from its steamapps folder onward, keeping that
 * folder's case, dropping the trailing separator and accepting forward slashes; a path without a
 * steamapps part gives null.
 */
using System.IO;
using Dratavo.Radium.Games.Steam;
using Xunit;

namespace Dratavo.Tests.Games
{
    public class SteamGamePathExtractorTests
    {
        [Fact]
        public void AHintPathKeepsItsPartFromSteamappsOnAndAPathOutsideSteamGivesNull()
        {
            var extractor = new SteamGamePathExtractor();

            Assert.Equal(Path.Combine("SteamApps", "common", "Skyrim"), extractor.GetRelativeGamePath(@"%ProgramFiles(x86)%\Steam\SteamApps\common\Skyrim\"));
            Assert.Equal(Path.Combine("steamapps", "common", "Game"), extractor.GetRelativeGamePath("D:/SteamLibrary/steamapps/common/Game"));
            Assert.Null(extractor.GetRelativeGamePath(@"C:\Games\Skyrim"));
        }
    }
}
