/*
 * Keeps per-game running byte totals for already-installed and total-installed mod sizes, each
 * with get, add and reset operations.
 */
namespace Dratavo.Domain.Analytics
{
    public interface IDiskSizeRepository
    {
        long GetAlreadyInstalledModDiskSize(int gameId);
        void AddToAlreadyInstalledModDiskSize(int gameId, long size);
        void ResetAlreadyInstalledModDiskSize(int gameId);
        long GetTotalInstalledModDiskSize(int gameId);
        void AddToTotalInstalledModDiskSize(int gameId, long size);
        void ResetTotalInstalledModDiskSize(int gameId);
    }
}
