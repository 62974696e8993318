using System;

namespace Dratavo.Domain.Games.Instance
{
    public interface IDomainGameInstance
    {
        /// <summary>
        /// The instance id has no setter, unlike Name and GameVersion.
        /// </summary>
        Guid Guid { get; }
        string Name { get; set; }
        Game Game { get; }
        string GameVersion { get; set; }
        string InstallPath { get; }
        /// Mark if you need to run recommended or smart scan through <see cref="IGameInstanceScanService"></see>
        GameInstanceScanStatus ScanStatus { get; set; }
        CategorySection[] Sections { get; }

        /// <summary>
        /// Takes a mod id as an int and answers only for this instance.
        /// </summary>
        bool IsModInstalled(int modID);
        bool ApplyGameVersionFilterOnAvailableUpdates { get; }
    }
}
