/*
 * Contract for one package format, identified by its package type. It scans single files into scan
 * results, detects addons in a game instance section, and installs or uninstalls addons. Empty
 * files are hashed during detection unless the caller passes false.
 */
using System.IO;
using Dratavo.Domain.Games;
using Dratavo.Domain.Projects;

namespace Dratavo.Radium.Addons.PackageFormats
{
    public interface IPackageFormat
    {
        GameSectionPackageMapPackageType PackageType { get; }

        void Uninstall(IGameInstance gameInstance, IModInstance installedAddon);
        void Install();

        void DetectAddons(IGameInstance gameInstance, CategorySection section, bool hashEmptyFiles = true);

        ScanResult ScanFile(FileInfo pFile, CategorySection section);
    }
}
