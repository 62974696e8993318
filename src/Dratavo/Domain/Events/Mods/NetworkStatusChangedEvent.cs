/*
 * Immutable MediatR notification carrying one flag for whether internet access is available.
 */
namespace Dratavo.Domain.Events.Mods
{
    using MediatR;

    public class NetworkStatusChangedEvent : IEvent, INotification {
        public NetworkStatusChangedEvent(bool isInternetAvailable) {
            IsInternetAvailable = isInternetAvailable;
        }

        public bool IsInternetAvailable { get; }
    }
}
