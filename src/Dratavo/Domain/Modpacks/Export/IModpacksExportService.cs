/*
 * Export entry points keyed by a numeric game id: export a modpack, or fetch its selectable export
 * tree.
 */
using System.Threading.Tasks;

namespace Dratavo.Domain.Modpacks.Export
{
    public interface IModpacksExportService
    {
        Task ExportModpack(int gameId, ExportModpackCommand command, string operationId = null);

        Task<ExportModpackItem> GetExportTreeAsync(int gameId, string modpackInstanceId);
    }
}
