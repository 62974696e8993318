/*
 * Sends each export request to the game-specific service whose GameId matches the numeric id. The
 * lookup table is built once, in the constructor.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using JetBrains.Annotations;

namespace Dratavo.Domain.Modpacks.Export
{
    public class ModpacksExportService : IModpacksExportService
    {
        private readonly Dictionary<int, IConcreteModpacksExportService> _concreteModpacksExportServices;

        public ModpacksExportService([NotNull] IEnumerable<IConcreteModpacksExportService> concreteModpackExportServices)
        {
            // Keys are the GameId values cast to int, to match the int ids callers pass in.
            // ToDictionary throws if two services report the same GameId.
            _concreteModpacksExportServices = concreteModpackExportServices.ToDictionary(item => (int) item.GameId);
        }

        public Task ExportModpack(int gameId, ExportModpackCommand command, string operationId = null)
        {
            // For an unknown game id, the export finishes at once as a no-op and no error is
            // raised.
            if (!_concreteModpacksExportServices.TryGetValue(gameId, out var service))
            {
                return Task.CompletedTask;
            }
            
            return service.ExportModpack(command, operationId);
        }

        public Task<ExportModpackItem> GetExportTreeAsync(int gameId, string modpackInstanceId)
        {
            // For an unknown game id, the result is a completed task holding a null tree, not an
            // exception.
            if (!_concreteModpacksExportServices.TryGetValue(gameId, out var service))
            {
                return Task.FromResult<ExportModpackItem>(null);
            }

            return service.GetExportTreeAsync(modpackInstanceId);
        }
    }
}
