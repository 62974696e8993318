/*
 * Relays a change in internet availability to the agent notifications service as a single boolean,
 * the event's IsInternetAvailable flag. Nothing is awaited, so a completed task is returned.
 */
using MediatR;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Domain.Events.Mods;

namespace Dratavo.Domain.Events.Handling.Mods;

public class NetworkStatusChangedEventHandler : INotificationHandler<NetworkStatusChangedEvent>
{
    private readonly IAgentNotifications _agentNotifications;

    public NetworkStatusChangedEventHandler(IAgentNotifications agentNotifications)
    {
        _agentNotifications = agentNotifications;
    }
    public Task Handle(NetworkStatusChangedEvent notification, CancellationToken cancellationToken)
    {
        var isInternetAvailable = notification.IsInternetAvailable;

        _agentNotifications.RaiseNetworkStatusChanged(isInternetAvailable);

        return Task.CompletedTask;
    }
}
