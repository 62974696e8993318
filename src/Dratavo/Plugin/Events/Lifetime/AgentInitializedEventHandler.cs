using FenlaLia.Contract.Agent;
using Dratavo.Domain.Events.Lifetime;

using MediatR;

using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Plugin.Events.Lifetime;

/// <summary>
/// Agent Initialized Event Handler
/// </summary>
public class AgentInitializedEventHandler : INotificationHandler<AgentInitializedEvent>
{
    private readonly IAgentNotifications _agentNotifications;

    /// <summary>
    /// Creates a new <see cref="AgentInitializedEventHandler" />
    /// </summary>
    /// <param name="agentNotifications">Agent Notification Events to broadcast on</param>
    public AgentInitializedEventHandler(IAgentNotifications agentNotifications)
    {
        _agentNotifications = agentNotifications;
    }

    /// <summary>
    /// Handles the AgentInitializedEvent
    /// </summary>
    public Task Handle(AgentInitializedEvent notification, CancellationToken cancellationToken)
    {
        // The event carries no data; the client only learns that the agent finished initializing.
        _agentNotifications.RaiseInitialized();

        return Task.CompletedTask;
    }
}
