using FenlaLia.Contract.Agent;
using Dratavo.Domain.Events.Modpacks;

using MediatR;

using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Plugin.Events.Modpacks;

/// <summary>
/// Modpack Instance Detected Event Handler
/// </summary>
public class ModpackInstanceDetectedEventHandler : INotificationHandler<ModpackDetectedEvent>
{
    private readonly IAgentNotifications _agentNotifications;

    /// <summary>
    /// Creates a new <see cref="ModpackInstanceDetectedEventHandler" />
    /// </summary>
    /// <param name="agentNotifications">Agent Notification Events to broadcast on</param>
    public ModpackInstanceDetectedEventHandler(IAgentNotifications agentNotifications)
    {
        _agentNotifications = agentNotifications;
    }

    /// <summary>
    /// Handles the ModpackDetectedEvent
    /// </summary>
    public Task Handle(ModpackDetectedEvent notification, CancellationToken cancellationToken)
    {
        // Only the modpack id reaches the client; the client must look up details itself.
        _agentNotifications.RaiseModpackDetected(notification.ModpackId);

        return Task.CompletedTask;
    }
}
