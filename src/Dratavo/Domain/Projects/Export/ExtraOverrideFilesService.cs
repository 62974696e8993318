/*
 * Sends a copy request to the copier registered for the given game, keyed by each copier's GameId;
 * games without one are silently skipped.
 */
using System.Collections.Generic;
using System.Linq;
using Dratavo.Domain.Games;

namespace Dratavo.Domain.Projects.Export
{
	public class ExtraOverrideFilesService : IExtraOverrideFilesService
	{
		readonly Dictionary<GameId, IConcreteExtraOverrideFilesService> _concreteExtraOverrideFilesServices;

		public ExtraOverrideFilesService(IEnumerable<IConcreteExtraOverrideFilesService> concreteExtraOverrideFilesService)
		{
			// ToDictionary throws if two copiers report the same GameId, so construction fails on
			// duplicates.
			_concreteExtraOverrideFilesServices = concreteExtraOverrideFilesService.ToDictionary(item => item.GameId);
		}

		public void CopyExtraOverrides(GameId gameId, CopyExtraOverridesOperation exportOperation)
		{
			// An unregistered game returns without copying anything and raises no error.
			if (!_concreteExtraOverrideFilesServices.TryGetValue(gameId, out var concreteService))
			{
				return;
			}

			concreteService.CopyExtraOverrides(exportOperation);
		}
	}
}
