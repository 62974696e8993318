/*
 * Describes one game version a file targets, by version string, display name and type id; all
 * three are fixed after construction, and the class holds no comparison logic itself.
 */
namespace Dratavo.Domain.Mods.Files
{
    public class SortableGameVersion
    {
        private SortableGameVersion() { }

        public SortableGameVersion(string gameVersion, string gameVersionName, int gameVersionTypeId)
        {
            GameVersion = gameVersion;
            GameVersionName = gameVersionName;
            GameVersionTypeId = gameVersionTypeId;
        }

        public string GameVersion { get; private set; }

        public string GameVersionName { get; private set; }

        public int GameVersionTypeId { get; private set; }
    }
}
