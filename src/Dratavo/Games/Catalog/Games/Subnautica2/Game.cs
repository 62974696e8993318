/*
 * Configures Subnautica2 with three categories, plain pak mods, blueprint mods and UE4SS mods,
 * which are all supported and local, with the first two preferred. Pak assets have two target
 * paths, Paks\~mods and Paks\LogicMods. UE4SS is set up in the GameSubdir layout from a pinned
 * download.
 */
using System.Collections.Generic;
using Dratavo.Domain.Games;
using Dratavo.Games.Generic;
using Dratavo.Games.Modloader.Ue4ss;

namespace Dratavo.Games.Catalog.Games.Subnautica2
{
    internal static class Game
    {
        // UE4SS layout constants. Loose UE4SS-format mods live under the
        // game's own ue4ss\Mods folder.
        private const string kUe4ssRootPath = @"Subnautica2";
        /// <summary>
        /// Target folder for UE4SS mods through modCategoryDestinations; it lies inside the
        /// kUe4ssRootPath folder.
        /// </summary>
        private const string kUe4ssModsRelativePath = @"Subnautica2\Binaries\Win64\ue4ss\Mods";

        // Pinned UE4SS fork release (tag 1.0.0-pre.1) for this game.
        private const string kUe4ssDownloadUrl = @"https://github.com/Subnautica2Modding/Subnautica2-UE4SS/releases/download/1.0.0-pre.1/UE4SS_SN2.zip";

        /// <summary>
        /// Blueprint mods need UE4SS, but unlike UE4SS mods they get no mods.txt entry. This is the
        /// only game in the catalog that passes a downloadUrl.
        /// </summary>
        internal static readonly GenericGameOptions Options = new GenericGameOptions(
            gameId: GameId.Subnautica2,
            name: "Subnautica2",
            pakFileAssetTargetPath: new[] {
                @"Paks\~mods",
                @"Paks\LogicMods"
            },

            supportedCategories: new[] {
                (int) CategoryClasses.Mods,
                (int) CategoryClasses.BlueprintMods,
                (int) CategoryClasses.UE4SSMods
            },

            localModCategories: new[] {
                (int) CategoryClasses.Mods,
                (int) CategoryClasses.BlueprintMods,
                (int) CategoryClasses.UE4SSMods
            },

            preferredModCategories: new[] {
                (int) CategoryClasses.Mods,
                (int) CategoryClasses.BlueprintMods
            },

            modCategoryDestinations: new Dictionary<int, string> {
                { (int) CategoryClasses.UE4SSMods, kUe4ssModsRelativePath }
            },

            modloaderOptions: new Ue4ssGameOptions(
                gameId: GameId.Subnautica2,
                ue4ssRoot: kUe4ssRootPath,
                layout: Ue4ssLayout.GameSubdir,
                needsUe4ssCategoryClassIds: new[] {
                    (int) CategoryClasses.UE4SSMods,
                    (int) CategoryClasses.BlueprintMods
                },
                modsTxtEntryCategoryClassIds: new[] {
                    (int) CategoryClasses.UE4SSMods
                },
                downloadUrl: kUe4ssDownloadUrl
            )
        );
    }

    /// <summary>
    /// Ids are consecutive; each one is cast to int where the options above take category ids.
    /// </summary>
    internal enum CategoryClasses
    {
        Mods = 10795,
        BlueprintMods = 10796,
        UE4SSMods = 10797,
    }
}
