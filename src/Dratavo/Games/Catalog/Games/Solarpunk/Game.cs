/*
 * Declares Solarpunk as a pak-only game: its single category class is the supported, local and
 * preferred one, pak assets go to Paks\~mods, and no modloader or category destinations are given.
 */
using Dratavo.Domain.Games;
using Dratavo.Games.Generic;

namespace Dratavo.Games.Catalog.Games.Solarpunk
{
    internal static class Game
    {
        internal static readonly GenericGameOptions Options = new GenericGameOptions(
            gameId: GameId.Solarpunk,
            name: "Solarpunk",
            pakFileAssetTargetPath: new[] { @"Paks\~mods" },
            supportedCategories: new[] { (int) CategoryClasses.Mods },
            localModCategories: new[] { (int) CategoryClasses.Mods },
            preferredModCategories: new[] { (int) CategoryClasses.Mods }
        );
    }

    internal enum CategoryClasses
    {
        Mods = 10986,
    }
}
