/*
 * Holds the Subnautica 2 scan extension, UE4SS folder paths and download location. It bundles them
 * into one shared Ue4ssGameOptions instance that both the install hooks and the prerequisites
 * service are built from.
 */
#pragma warning disable CA1062 // Validate arguments of public methods

namespace Dratavo.Games.Subnautica2;

using Autofac;
using Dratavo.Games.Modloader.Ue4ss;
using Dratavo.Games.Subnautica2.Specifications;

internal class Constants
{
    public static readonly string[] kSupportedScanExtensions = { ".pak" };
    public static readonly string kUE4SSModsRelativePath = $@"Subnautica2\Binaries\Win64\ue4ss\Mods";
    public static readonly string kUE4SSRootPath = @"Subnautica2";
    public static readonly string kUE4SSDownloadUrl = $@"https://github.com/Subnautica2Modding/Subnautica2-UE4SS/releases/download/1.0.0-pre.1/UE4SS_SN2.zip";

    /// <summary>
    /// Two category lists are passed: the first names UE4SSMods and BlueprintMods, the second only
    /// UE4SSMods.
    /// </summary>
    internal static readonly Ue4ssGameOptions kUe4ssOptions = new(
        Domain.Games.GameId.Subnautica2,
        kUE4SSRootPath,
        Ue4ssLayout.DirectoryLayout,
        new[] { (int)CategoryClasses.UE4SSMods, (int)CategoryClasses.BlueprintMods },
        new[] { (int)CategoryClasses.UE4SSMods },
        kUE4SSDownloadUrl);
}
