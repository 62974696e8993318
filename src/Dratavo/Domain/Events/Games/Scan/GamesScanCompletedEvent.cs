/*
 * Immutable MediatR notification with two flags, set once in the constructor: whether the scan was
 * comprehensive and whether it was canceled.
 */
namespace Dratavo.Domain.Events.Games.Scan
{
    using MediatR;

    /// <summary>
    /// Represents a scan completed event.
    /// </summary>
    public class GamesScanCompletedEvent : IEvent, INotification {
        public GamesScanCompletedEvent(bool isComprehensive, bool canceled) {
            IsComprehensive = isComprehensive;
            Canceled = canceled;
        }

        public bool IsComprehensive { get; }
        public bool Canceled { get; }
    }
}
