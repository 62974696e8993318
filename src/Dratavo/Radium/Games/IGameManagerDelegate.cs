using Dratavo.Radium.DesktopService.Features.Mods.Events;
using JetBrains.Annotations;

namespace Dratavo.Radium.Games
{
    /// <summary>
    /// IGameManagerDelegate provides methods associated with an active game scan.
    /// </summary>
    public interface IGameManagerDelegate
    {
        /// <summary>
        ///    ScanStarted is called when a scan begins.
        /// </summary>
        /// <param name="isComprehensive"></param>
        void ScanStarted(bool isComprehensive);

        /// <summary>
        ///    ScanCompleted is called when a scan has completed.
        /// </summary>
        /// <param name="isComprehensive"></param>
        /// <param name="canceled"></param>
        void ScanCompleted(bool isComprehensive, bool canceled);

        /// <summary>
        /// ScanProgress is called when a scan is in progress and has reported
        /// new information.
        /// </summary>
        [UsedImplicitly]
        void ScanProgress(GameDetectionProgressChangedEventArgs args);
    }
}
