namespace Dratavo.Domain.Events.Games.Scan
{
    using MediatR;

    /// <summary>
    /// Represents a scan started event.
    /// </summary>
    public class GamesScanStartedEvent : IEvent, INotification {
        /// <summary>
        /// Carries whether the scan is comprehensive, the same flag reported when it completes.
        /// </summary>
        public GamesScanStartedEvent(bool isComprehensive) {
            IsComprehensive = isComprehensive;
        }
        public bool IsComprehensive { get; }
    }
}
