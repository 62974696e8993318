namespace Dratavo.Domain.Games
{
    public enum GameSectionPackageMapPackageType
    {
        /// <summary>
        /// Explicit values start at 1 and zero is unnamed, so keep the numbers when adding members.
        /// </summary>
        Folder = 1,
        Ctoc = 2,
        SingleFile = 3,
        Cmod2 = 4,
        ModPack = 5,
        Mod = 6,
        CopyFile = 7,
        NoCopyDirectory = 8,
        UnzipDirectory = 9,
        OtherFile = 10
    }
}
