/*
 * Maps a Steam path to the game's relative path string.
 */
namespace Dratavo.Radium.Games.Steam
{
    public interface ISteamGamePathExtractor
    {
        string GetRelativeGamePath(string path);
    }
}
