/*
 * Base for game-specific adapters that keeps the bound instance and the default adapter. Its
 * lifecycle hooks do nothing, and the modding-folder flag and section calculation pass through to
 * the default adapter unless a subclass overrides them. A non-null default adapter is therefore
 * needed before either member is used.
 */
using System.Collections.Generic;
using Dratavo.Domain.Games;

namespace Dratavo.Radium.Games.GameInstanceGameAdapters
{
    public abstract class GameInstanceGameAdapter : IGameInstanceGameAdapter
    {
        protected IGameInstance _gameInstance;
        protected IGameInstanceGameAdapter _defaultAdapter;

        public virtual bool IsUsingModdingFolder => _defaultAdapter.IsUsingModdingFolder;

        protected GameInstanceGameAdapter(IGameInstance gameInstance, IGameInstanceGameAdapter defaultAdapter)
        {
            _gameInstance = gameInstance;
            _defaultAdapter = defaultAdapter;
        }

        public virtual void Init()
        {
        }
        public virtual void InitAfterCreation()
        {
        }
        public virtual void PerformMigration(IGameInstance prevGameInstance)
        {
        }
        public virtual List<CategorySection> CalculateGameSections()
        {
            return _defaultAdapter.CalculateGameSections();
        }
    }
}
