/*
 * One game's copier; its GameId is the dispatcher's lookup key.
 */
using Dratavo.Domain.Games;

namespace Dratavo.Domain.Projects.Export
{
	public interface IConcreteExtraOverrideFilesService
	{
		GameId GameId { get; }

		void CopyExtraOverrides(CopyExtraOverridesOperation exportOperation);
	}
}
