/*
 * Starts full or smart scans for one game instance id, with options defaulting to null, and scans
 * all instances by a given Type.
 */
using System;
using System.Threading.Tasks;

namespace Dratavo.Domain.Games.Instance
{
    public interface IGameInstanceScanService
    {
        void RunFullScanAsync(Guid gameInstanceID, GameInstanceScanOptions options = null);
        void RunSmartScanAsync(Guid gameInstanceID, GameInstanceScanOptions options = null);
        Task ScanAllByTypeAsync(Type type);
    }
}
