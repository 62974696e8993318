using System.Threading;
using System.Threading.Tasks;

using MediatR;

using Dratavo.Domain.Events.Mods;
using FenlaLia.Contract.Agent;

namespace Dratavo.Plugin.Events.Mods;

/// <summary>
/// Network Status Changed Event Handler
/// </summary>
public class NetworkStatusChangedEventHandler : INotificationHandler<NetworkStatusChangedEvent>
{
    private readonly IAgentNotifications _agentNotifications;

    /// <summary>
    /// Creates a new <see cref="NetworkStatusChangedEventHandler" />
    /// </summary>
    /// <param name="agentNotifications">Agent Notification Events to broadcast on</param>
    public NetworkStatusChangedEventHandler(IAgentNotifications agentNotifications)
    {
        _agentNotifications = agentNotifications;
    }

    /// <summary>
    /// Handles the NetworkStatusChangedEvent
    /// </summary>
    public Task Handle(NetworkStatusChangedEvent notification, CancellationToken cancellationToken)
    {
        // Only the availability flag is passed on; the event carries no further network detail.
        bool isInternetAvailable = notification.IsInternetAvailable;

        // The client gets a plain true or false for internet availability.
        _agentNotifications.RaiseNetworkStatusChanged(isInternetAvailable);

        return Task.CompletedTask;
    }
}
