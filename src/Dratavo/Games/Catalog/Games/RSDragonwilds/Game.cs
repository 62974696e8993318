/*
 * Sets up RSDragonwilds with two categories, pak mods and UE4SS mods, which are both supported and
 * local, with pak mods preferred by default. UE4SS mods use the RootMods layout and are the only
 * category that needs UE4SS or gets a mods.txt entry.
 */
using Dratavo.Domain.Games;
using Dratavo.Games.Generic;
using Dratavo.Games.Modloader.Ue4ss;

namespace Dratavo.Games.Catalog.Games.RSDragonwilds
{
    internal static class Game
    {
        // UE4SS root dir inside the game install (RSDragonwilds\Binaries\Win64\ue4ss\Mods).
        private const string kUe4ssRootPath = @"RSDragonwilds";

        /// <summary>
        /// Windrose uses the same RootMods layout but passes a modCategoryDestinations entry; this
        /// game gives none, so UE4SS mods get no explicit target folder here.
        /// </summary>
        internal static readonly GenericGameOptions Options = new GenericGameOptions(
            gameId: GameId.RSDragonwilds,
            name: "RSDragonwilds",
            pakFileAssetTargetPath: new[] { @"Paks\~mods" },

            supportedCategories: new[] {
                (int) CategoryClasses.PakMods,
                (int) CategoryClasses.UE4SSMods
            },

            localModCategories: new[] {
                (int) CategoryClasses.PakMods,
                (int) CategoryClasses.UE4SSMods
            },

            // Default to classic paks.
            preferredModCategories: new[] {
                (int) CategoryClasses.PakMods
            },

            modloaderOptions: new Ue4ssGameOptions(
                gameId: GameId.RSDragonwilds,
                ue4ssRoot: kUe4ssRootPath,
                layout: Ue4ssLayout.RootMods,
                needsUe4ssCategoryClassIds: new[] { (int) CategoryClasses.UE4SSMods },
                modsTxtEntryCategoryClassIds: new[] { (int) CategoryClasses.UE4SSMods }
            )
        );
    }

    /// <summary>
    /// Ids are cast to int wherever the options above take category ids.
    /// </summary>
    internal enum CategoryClasses
    {
        PakMods = 11525,
        UE4SSMods = 11526,
    }
}
