/*
 * Declares the UE4SS install, check, config-patch and mods.txt operations, and the layouts that
 * choose where UE4SS lives under a game folder.
 */
using System.Threading.Tasks;

namespace Dratavo.Games.Modloader.Ue4ss;

public enum Ue4ssLayout
{
    Default             = 0,
    Ue4ssFolder         = 1,
    /// <summary>
    /// Checks and config patching look in Binaries/Win64/ue4ss, but the archive is copied into
    /// Binaries/Win64 itself.
    /// </summary>
    Ue4ssFolderInZip    = 2,

    // The names the game options use: Binaries/Win64 itself, or its ue4ss subfolder.
    Legacy              = Default,
    /// <summary>
    /// The aliases share values with Default and Ue4ssFolder, so a switch over Ue4ssLayout treats
    /// each alias as its base member.
    /// </summary>
    Win64               = Default,
    RootMods            = Ue4ssFolder,
    GameSubdir          = Ue4ssFolder,
    DirectoryLayout     = Ue4ssFolder,
}

public interface IUE4SSManagementService
{
    Task       InstallAsync(string targetPath, Ue4ssLayout layout = Ue4ssLayout.Default, string downloadUrl = null);
    bool       IsInstalled(string path);
    void       PatchConfig(string path);

    Task EnableMod(string modsPath, string modFolder);
}
