/*
 * Chooses and builds the adapter for a game instance. At construction each registered adapter
 * yields a prototype. Create clones the first prototype whose GameId matches, otherwise one from
 * the optional configured adapters, and otherwise returns the default adapter.
 */
using System.Collections.Generic;
using Dratavo.Radium.Addons;

namespace Dratavo.Radium.Games.GameInstanceGameAdapters
{
    public class GameInstanceGameAdapterFactory
    {
        private readonly IConfiguredGameInstanceAdapters _configuredAdapters;
        private readonly List<IClonableGameInstanceGameAdapter> _adapters = new();

        public GameInstanceGameAdapterFactory(IEnumerable<IClonableGameInstanceGameAdapter> adapterFactories,
            IConfiguredGameInstanceAdapters configuredAdapters = null)
        {
            foreach (var adapterFactory in adapterFactories)
            {
                _adapters.Add(adapterFactory.CreatePrototype());
            }

            _configuredAdapters = configuredAdapters;
        }

        public IGameInstanceGameAdapter Create(IGameInstance gameInstance)
        {
            // A null instance or Game maps to id 0. The default adapter is always built and is
            // handed to any clone to delegate to.
            var gameId = gameInstance?.Game?.Id ?? 0;
            var defaultAdapter = new GameInstanceGameAdapterDefault(gameInstance);

            var clonableGameInstanceGameAdapter = _adapters.Find(adptr => adptr.GameId == gameId)
                ?? _configuredAdapters?.GetInstanceAdapter(gameId);

            return clonableGameInstanceGameAdapter is null
                ? defaultAdapter
                : clonableGameInstanceGameAdapter.Clone(gameInstance, defaultAdapter);
        }
    }
}
