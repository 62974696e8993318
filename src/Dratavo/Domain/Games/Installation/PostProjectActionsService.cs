/*
 * Routes post-install and post-uninstall actions to the per-game implementation whose GameId
 * matches the argument. The constructor indexes the implementations by GameId once. A game with no
 * implementation gets an already completed task, so callers can await the result in every case.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.Domain.Mods;

namespace Dratavo.Domain.Games.Installation
{
    public class PostProjectActionsService : IPostProjectActionsService
    {
        private readonly Dictionary<GameId, IConcretePostProjectActionsService> _concretePostProjectActionsServices;

        public PostProjectActionsService(IEnumerable<IConcretePostProjectActionsService> concretePostProjectActionsServices)
        {
            // ToDictionary throws if two implementations report the same GameId, so at most one
            // may be registered per game.
            _concretePostProjectActionsServices = concretePostProjectActionsServices.ToDictionary(item => item.GameId);
        }

        public Task PreformPostInstallation(IModInstance instance, GameId gameId)
        {
            if (!_concretePostProjectActionsServices.TryGetValue(gameId, out var concretePostProjectActionsService))
            {
                return Task.CompletedTask;
            }

            return concretePostProjectActionsService.PreformPostInstallation(instance);
        }

        public Task PreformPostUninstallation(IModInstance instance, GameId gameId)
        {
            if (!_concretePostProjectActionsServices.TryGetValue(gameId, out var concretePostProjectActionsService))
            {
                return Task.CompletedTask;
            }

            return concretePostProjectActionsService.PreformPostUninstallation(instance);
        }

    }
}
