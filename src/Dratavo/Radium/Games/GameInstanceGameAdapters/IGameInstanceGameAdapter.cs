/*
 * Per-game behaviour for a game instance: initialization before and after creation, migration from
 * a previous instance, and computing its category sections.
 */
using System.Collections.Generic;
using Dratavo.Domain.Games;
using Dratavo.Radium.Games.Steam;

namespace Dratavo.Radium.Games.GameInstanceGameAdapters
{
    public interface IGameInstanceGameAdapter
    {
        bool IsUsingModdingFolder { get; }

        void Init();

        void InitAfterCreation();

        void PerformMigration(IGameInstance prevGameInstance);

        List<CategorySection> CalculateGameSections();
    }
}
