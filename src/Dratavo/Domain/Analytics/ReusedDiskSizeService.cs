/*
 * Collects install sizes per mod file and game instance, flags updates, then sends them. The
 * labels distinguish already-installed sizes from total-installed sizes.
 */
namespace Dratavo.Domain.Analytics
{
    public interface IReusedDiskSizeService
    {
        void Collect(int installModFileId, long installModFileSize, System.Guid currentGameInstance, int gameId, bool isUpdate);
        System.Threading.Tasks.Task SendAnalyticsAsync();
    }

    public static class ReusedDiskSizeEventType
    {
        public const string AlreadyInstalled = "already_installed";
        public const string TotalInstalled = "total_installed";
    }
}
