/*
 * Immutable scan settings in which each flag defaults to false. So new GameInstanceScanOptions()
 * disallows running during an install, shows no completion notification and keeps the cache.
 */
namespace Dratavo.Domain.Games.Instance
{
    public class GameInstanceScanOptions
    {
        public GameInstanceScanOptions(bool allowDuringInstall = false, bool showScanCompleteNotification = false, bool invalidateCache = false)
        {
            AllowDuringInstall = allowDuringInstall;
            ShowScanCompleteNotification = showScanCompleteNotification;
            InvalidateCache = invalidateCache;
        }

        public bool AllowDuringInstall { get; }
        public bool ShowScanCompleteNotification { get; }
        public bool InvalidateCache { get; }
    }
}
