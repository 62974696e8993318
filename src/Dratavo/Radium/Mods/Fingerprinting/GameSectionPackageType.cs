using Dratavo.Domain.Games;

namespace Dratavo.Radium.Mods.Fingerprinting
{
    /// <summary>
    /// The fingerprint service's names for the section package types it treats apart; each has
    /// the value of the <see cref="GameSectionPackageMapPackageType"/> it stands for, as the
    /// service compares them after a cast: local mod packs are module folders (Folder), Overwolf
    /// mods the other module-based type (Cmod2), service mod packs ModPack, single mods Mod and
    /// texture repositories CopyFile.
    /// </summary>
    internal enum GameSectionPackageType
    {
        Mods_ModPack_Local = GameSectionPackageMapPackageType.Folder,
        Mods_Overwolf = GameSectionPackageMapPackageType.Cmod2,
        Mods_ModPack_LandeZo = GameSectionPackageMapPackageType.ModPack,
        Mods_Singles = GameSectionPackageMapPackageType.Mod,
        Repos_Texture = GameSectionPackageMapPackageType.CopyFile
    }
}
