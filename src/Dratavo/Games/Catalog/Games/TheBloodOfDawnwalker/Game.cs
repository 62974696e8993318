/*
 * Registers TheBloodOfDawnwalker as a pak-only game: one category class serves as supported, local
 * and preferred, pak assets go to Paks\~mods, and no modloader or category destinations are given.
 */
using Dratavo.Domain.Games;
using Dratavo.Games.Generic;

namespace Dratavo.Games.Catalog.Games.TheBloodOfDawnwalker
{
    internal static class Game
    {
        internal static readonly GenericGameOptions Options = new GenericGameOptions(
            gameId: GameId.TheBloodOfDawnwalker,
            name: "TheBloodOfDawnwalker",
            pakFileAssetTargetPath: new[] { @"Paks\~mods" },

            supportedCategories: new[] {
                (int) CategoryClasses.Mods
            },

            localModCategories: new[] {
                (int) CategoryClasses.Mods
            },

            preferredModCategories: new[] {
                (int) CategoryClasses.Mods
            }
        );
    }

    internal enum CategoryClasses
    {
        Mods = 11480,
    }
}
