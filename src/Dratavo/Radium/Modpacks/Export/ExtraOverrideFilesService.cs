/*
 * Dispatches the copying of game-specific extra override files to the concrete service registered
 * for that game. For a game with no registered service, nothing is copied and no error is raised.
 */
using Dratavo.Domain.Games;
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.Radium.Modpacks.Export
{
    public interface IExtraOverrideFilesService
    {
        void CopyExtraOverrides(GameId gameId, CopyExtraOverridesOperation exportOperation);
    }

    public class ExtraOverrideFilesService : IExtraOverrideFilesService
    {
        private readonly Dictionary<GameId, IConcreteExtraOverrideFilesService> _concreteExtraOverrideFilesServices;

        public ExtraOverrideFilesService(IEnumerable<IConcreteExtraOverrideFilesService> concreteExtraOverrideFilesService)
        {
            // ToDictionary throws ArgumentNullException for a null sequence and ArgumentException
            // when two services share a GameId.
            _concreteExtraOverrideFilesServices = concreteExtraOverrideFilesService.ToDictionary(item => item.GameId);
        }

        public void CopyExtraOverrides(GameId gameId, CopyExtraOverridesOperation exportOperation)
        {
            // Missing game is a silent no-op; the operation's target folder is left as the caller
            // prepared it.
            if (!_concreteExtraOverrideFilesServices.TryGetValue(gameId, out var strategy))
            {
                return;
            }
            strategy.CopyExtraOverrides(exportOperation);
        }
    }
}
