/*
 * Describes the export work for one game: it reports its GameId, exports a modpack from a command
 * and builds an instance's export tree.
 */
using System.Threading.Tasks;
using Dratavo.Domain.Games;

namespace Dratavo.Domain.Modpacks.Export
{
    public interface IConcreteModpacksExportService
    {
        GameId GameId { get; }

        Task ExportModpack(ExportModpackCommand command, string operationId = null);

        Task<ExportModpackItem> GetExportTreeAsync(string modpackInstanceId);
    }
}
