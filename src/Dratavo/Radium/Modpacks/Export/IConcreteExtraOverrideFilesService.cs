/*
 * Per-game override copier that ExtraOverrideFilesService looks up by its GameId.
 */
using Dratavo.Domain.Games;

namespace Dratavo.Radium.Modpacks.Export
{
    public interface IConcreteExtraOverrideFilesService
    {
        GameId GameId { get; }
        void CopyExtraOverrides(CopyExtraOverridesOperation exportOperation);
    }
}
