using System.Collections.Generic;
using Dratavo.Domain.Games;
using Dratavo.Games.Generic;
using Dratavo.Games.Modloader.Ue4ss;

namespace Dratavo.Games.Catalog.Games.Windrose
{
    /// <summary>
    /// Configures Windrose with pak mods and UE4SS mods, which are both supported and local, with
    /// pak mods preferred. UE4SS mods go to the ue4ss\Mods folder under R5 and use the RootMods
    /// layout. They are the only category that needs UE4SS or gets a mods.txt entry.
    /// </summary>
    internal static class Game
    {
        /// <summary>
        /// The UE4SS root differs from the game name, and kScriptsFolderRelativePath starts with
        /// it.
        /// </summary>
        private const string kUe4ssRootPath = @"R5";
        private const string kScriptsFolderRelativePath = @"R5\Binaries\Win64\ue4ss\Mods";

        internal static readonly GenericGameOptions Options = new GenericGameOptions(
            gameId: GameId.Windrose,
            name: "Windrose",
            pakFileAssetTargetPath: new[] { @"Paks\~mods" },

            supportedCategories: new[] {
                (int) CategoryClasses.Mods,
                (int) CategoryClasses.UE4SSMods
            },

            localModCategories: new[] {
                (int) CategoryClasses.Mods,
                (int) CategoryClasses.UE4SSMods
            },

            preferredModCategories: new[] {
                (int) CategoryClasses.Mods
            },

            modCategoryDestinations: new Dictionary<int, string> {
                { (int) CategoryClasses.UE4SSMods, kScriptsFolderRelativePath }
            },

            modloaderOptions: new Ue4ssGameOptions(
                gameId: GameId.Windrose,
                ue4ssRoot: kUe4ssRootPath,
                layout: Ue4ssLayout.RootMods,
                needsUe4ssCategoryClassIds: new[] { (int) CategoryClasses.UE4SSMods },
                modsTxtEntryCategoryClassIds: new[] { (int) CategoryClasses.UE4SSMods }
            )
        );
    }

    /// <summary>
    /// Cast to int wherever the options above take category ids.
    /// </summary>
    internal enum CategoryClasses
    {
        Mods = 10755,
        UE4SSMods = 10765,
    }
}
