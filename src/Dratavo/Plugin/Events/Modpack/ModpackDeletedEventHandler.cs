using FenlaLia.Contract.Agent;
using Dratavo.Domain.Events.Modpacks;

using MediatR;

using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Plugin.Events.Modpack;

/// <summary>
/// Modpack Deleted Completed Event Handler
/// </summary>
public class ModpackDeletedEventHandler : INotificationHandler<DeleteModpackCompletedEvent>
{
    private readonly IAgentNotifications _agentNotifications;

    /// <summary>
    /// Creates a new <see cref="ModpackDeletedEventHandler" />
    /// </summary>
    /// <param name="agentNotifications">Agent Notification Events to broadcast on</param>
    public ModpackDeletedEventHandler(IAgentNotifications agentNotifications)
    {
        _agentNotifications = agentNotifications;
    }

    /// <summary>
    /// Handles the DeleteModpackCompletedEvent
    /// </summary>
    public Task Handle(DeleteModpackCompletedEvent notification, CancellationToken cancellationToken)
    {
        // The domain event carries the id as a string; Guid.Parse throws FormatException if it is
        // not a valid GUID, so the client is then not notified.
        _agentNotifications.RaiseModpackDeleted(Guid.Parse(notification.ModpackId));

        return Task.CompletedTask;
    }
}
