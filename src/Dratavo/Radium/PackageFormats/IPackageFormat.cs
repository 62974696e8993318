/*
 * Describes one add-on package format: its name, version and type, scanning a file or detecting
 * add-ons within a category section, and installing or uninstalling an add-on for a game instance.
 */
namespace Dratavo.Radium.PackageFormats
{
    using Dratavo.AddOns;
    using System.IO;

    public interface IPackageFormat
    {
        string Name { get; }

        int Version { get; }

        PackageTypes PackageType { get; }

        void Uninstall(IGameInstance gameInstance, IAddonInstance installedAddon);

        void Install();

        void DetectAddons(IGameInstance gameInstance, CategorySection section);

        ScanResult ScanFile(FileInfo pFile, CategorySection section);
    }
}
