/*
 * Fallback adapter for games with no specific adapter. It reports no modding folder, has no-op
 * lifecycle hooks and builds an instance's sections from its game's definitions. Game-specific
 * adapters hold one of these and delegate to it.
 */
using System.Collections.Generic;
using Dratavo.Domain.Games;
using Dratavo.Radium.Extensions;

namespace Dratavo.Radium.Games.GameInstanceGameAdapters
{
    public class GameInstanceGameAdapterDefault : IGameInstanceGameAdapter
    {
        private readonly IGameInstance _gameInstance;

        public bool IsUsingModdingFolder => false;

        public GameInstanceGameAdapterDefault(IGameInstance gameInstance)
        {
            _gameInstance = gameInstance;
        }

        public void Init()
        {
        }

        public void InitAfterCreation()
        {
        }

        public void PerformMigration(IGameInstance prevGameInstance)
        {
        }

        public List<CategorySection> CalculateGameSections()
        {
            var game = _gameInstance.Game;

            var sections = new List<CategorySection>();

            // A game with no section definitions yields an empty list, not null.
            if (game.CategorySections is null)
            {
                return sections;
            }

            foreach (var categoryInfo in game.CategorySections)
            {
                // Sections whose platform-safe path is null are dropped, so the result can be
                // shorter than the game's own list.
                if (categoryInfo.GetPlatformSafePath() is not null)
                {
                    // Clone
                    var clone = new CategorySection
                    {
                        Id = categoryInfo.Id,
                        GameId = categoryInfo.GameId,
                        Name = categoryInfo.Name,
                        PackageType = categoryInfo.PackageType,
                        Path = categoryInfo.Path,
                    };

                    // Each copy is bound to this instance's install path, so SetDirectory and
                    // later edits, such as the modding-folder override, change only these copies
                    // and never the game's shared section definitions.
                    clone.SetDirectory(_gameInstance.InstallPath);
                    clone.InitialInclusionPattern = categoryInfo.InitialInclusionPattern;
                    clone.ExtraIncludePattern = categoryInfo.ExtraIncludePattern;
                    sections.Add(clone);
                }
            }

            return sections;
        }
    }
}
