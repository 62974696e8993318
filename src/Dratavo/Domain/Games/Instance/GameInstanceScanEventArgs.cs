/*
 * Event data for a game instance scan, carrying the scan status and whether to show a notification
 * when the scan completes.
 */
using System;

namespace Dratavo.Domain.Games.Instance
{
    public class GameInstanceScanEventArgs : EventArgs
    {
        public GameInstanceScanEventArgs(GameInstanceScanStatus scanStatus, bool showNotificationOnComplete)
        {
            ScanStatus = scanStatus;
            ShowNotificationOnComplete = showNotificationOnComplete;
        }

        public GameInstanceScanStatus ScanStatus { get; }
        public bool ShowNotificationOnComplete { get;  }
    }
}
