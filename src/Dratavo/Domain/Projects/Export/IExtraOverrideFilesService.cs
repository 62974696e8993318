/*
 * Game-independent entry point taking the game id alongside the operation.
 */
using Dratavo.Domain.Games;

namespace Dratavo.Domain.Projects.Export
{
	public interface IExtraOverrideFilesService
	{
		void CopyExtraOverrides(GameId gameId, CopyExtraOverridesOperation exportOperation);
	}
}
