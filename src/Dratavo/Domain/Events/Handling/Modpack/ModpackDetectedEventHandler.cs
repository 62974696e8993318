/*
 * Relays a detected modpack to the agent notifications service by ModpackId and forwards nothing
 * else from the event. The call is synchronous, so a completed task is returned.
 */
using Dratavo.Domain.Events.Modpacks;
using MediatR;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Domain.Events.Handling.Modpack;

internal class ModpackDetectedEventHandler : INotificationHandler<ModpackDetectedEvent>
{
    private readonly IAgentNotifications _agentNotifications;

    public ModpackDetectedEventHandler(IAgentNotifications agentNotifications)
    {
        _agentNotifications = agentNotifications;
    }

    public Task Handle(ModpackDetectedEvent notification, CancellationToken cancellationToken)
    {
        _agentNotifications.RaiseModpackDetected(notification.ModpackId);

        return Task.CompletedTask;
    }
}
