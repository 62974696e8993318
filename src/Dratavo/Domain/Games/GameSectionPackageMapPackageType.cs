/*
 * Package kinds for a game section's package map, each given an explicit value from 1 to 26 in
 * sequence. Because the values are assigned explicitly, reordering the members leaves the numbers
 * unchanged, and a new kind needs its own value.
 */
namespace Dratavo.Domain.Games
{
    public enum GameSectionPackageMapPackageType
    {
        Folder = 1,
        Ctoc = 2,
        SingleFile = 3,
        Cmod2 = 4,
        ModPack = 5,
        Mod = 6,
        CopyFile = 7,
        NoCopyDirectory = 8,
        UnzipDirectory = 9,
        OtherFile = 10,
        AddonDirectory = 11,
        CmftMods = 12,
        DedicatedModdingFolder = 13,
        Directory = 14,
        Modification = 15,
        Mods = 16,
        Nested = 17,
        NonMinecraftAddon = 18,
        NonMinecraftModClient = 19,
        PatchPakMods = 20,
        RootDirectory = 21,
        Standard = 22,
        LibraryMod = 23,
        // Minecraft package kinds that Dratavo.AppService InstalledModMapper and Dratavo.Games.Minecraft ExportStrategy tell apart.
        WorldRoot = 24,
        ResourcePack = 25,
        ShaderPack = 26
    }
}
