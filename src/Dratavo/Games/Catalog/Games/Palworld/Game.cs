/*
 * Describes Palworld to the generic game handling. Pak assets go to Paks\~mods, and Lua code mods
 * are installed through UE4SS with the Legacy layout rooted at Pal. Patch pak and blueprint mods
 * are listed as local categories, while Lua mods are not.
 */
using System.Collections.Generic;
using Dratavo.Domain.Games;
using Dratavo.Games.Generic;
using Dratavo.Games.Modloader.Ue4ss;

namespace Dratavo.Games.Catalog.Games.Palworld
{
    internal static class Game
    {
        private const string kGameExecutablePath = @"Pal";
        /// <summary>
        /// Lua mods are placed here through modCategoryDestinations; the folder sits under the
        /// UE4SS root Pal, in Binaries\Win64\Mods rather than in a ue4ss subfolder.
        /// </summary>
        private const string kScriptsFolderRelativePath = @"Pal\Binaries\Win64\Mods";

        /// <summary>
        /// Passed as excludedMachineAssetSections; Palworld is the only game in this catalog that
        /// sets that argument.
        /// </summary>
        private const int kPatchPakModsSectionId = 564;

        internal static readonly GenericGameOptions Options = new GenericGameOptions(
            gameId: GameId.Palworld,
            name: "Palworld",
            pakFileAssetTargetPath: new[] { @"Paks\~mods" },

            supportedCategories: new[] {
                (int) CategoryClasses.PatchPakMods,
                (int) CategoryClasses.LuaCodeMods, // Dratavo.Games.Modloader.Ue4ss (installs via UE4SS)
                (int) CategoryClasses.BlueprintCodeMods
            },

            localModCategories: new[] {
                (int) CategoryClasses.PatchPakMods,
                (int) CategoryClasses.BlueprintCodeMods
            },

            preferredModCategories: null,

            modCategoryDestinations: new Dictionary<int, string> {
                { (int) CategoryClasses.LuaCodeMods, kScriptsFolderRelativePath }
            },

            modloaderOptions: new Ue4ssGameOptions(
                gameId: GameId.Palworld,
                ue4ssRoot: kGameExecutablePath,
                layout: Ue4ssLayout.Legacy,
                needsUe4ssCategoryClassIds: new[] { (int) CategoryClasses.LuaCodeMods },
                modsTxtEntryCategoryClassIds: new[] { (int) CategoryClasses.LuaCodeMods }
            ),

            excludedMachineAssetSections: new[] { kPatchPakModsSectionId }
        );
    }

    /// <summary>
    /// These values are cast to int wherever the options above take category ids.
    /// </summary>
    internal enum CategoryClasses
    {
        BlueprintCodeMods = 6840,
        CppCodeMods = 6847,
        LuaCodeMods = 6839,
        PatchPakMods = 6830,
    }
}
