/*
 * File names and folder names shared by the UE4SS install code. IsInstalled checks for each name
 * in Ue4ssFileNames. RemoveLegacyFiles deletes each name in LegacyUe4ssFiles. The path resolvers
 * build their folders from kUe4ssPath and kUe4ssSubfolder.
 */
namespace Dratavo.Games.Core.UE4SS;

internal class Constants
{
    public static readonly string[] Ue4ssFileNames = new[]
    {
        "UE4SS.dll",
        "dwmapi.dll",
        "UE4SS-settings.ini"
    };

    public static readonly string[] LegacyUe4ssFiles = new[]
    {
        "xinput1_3.dll"
    };

    const string xInput    = "xinput1_3.dll";
    /// <summary>
    /// Relative to the game's target folder. With the ue4ss subfolder this gives
    /// Binaries/Win64/ue4ss.
    /// </summary>
    public static readonly string kUe4ssPath      = "Binaries/Win64";
    public static readonly string kUe4ssSubfolder = "ue4ss";
    public const  string SettingsIni      = "UE4SS-settings.ini";
    const         string ue4ss            = "UE4SS.dll";
    const         string dwmapi           = "dwmapi.dll";
}
