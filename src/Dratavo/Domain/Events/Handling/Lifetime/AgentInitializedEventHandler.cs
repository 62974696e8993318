/*
 * Tells the agent notifications service that the agent has initialized. No data from the event is
 * used, so RaiseInitialized takes no arguments and the handler returns a completed task.
 */
using Dratavo.Domain.Events.Lifetime;
using MediatR;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Domain.Events.Handling.Lifetime;

public class AgentInitializedEventHandler : INotificationHandler<AgentInitializedEvent>
{
    private readonly IAgentNotifications _agentNotifications;

    public AgentInitializedEventHandler(IAgentNotifications agentNotifications)
    {
        _agentNotifications = agentNotifications;
    }
    public Task Handle(AgentInitializedEvent notification, CancellationToken cancellationToken)
    {
        _agentNotifications.RaiseInitialized();

        return Task.CompletedTask;
    }
}
