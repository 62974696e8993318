/*
 * Relays a process exit to the agent notifications service with the process Id, its exit code and
 * whether the app terminated it; the call is synchronous and a completed task is returned.
 */
using Dratavo.Domain.Events.IO;
using MediatR;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Domain.Events.Handling.IO;

internal class ProcessExitedEventHandler : INotificationHandler<ProcessExitedEvent>
{
    private readonly IAgentNotifications _agentNotifications;
    public ProcessExitedEventHandler(IAgentNotifications agentNotifications)
    {
        _agentNotifications = agentNotifications;
    }
    public Task Handle(ProcessExitedEvent notification, CancellationToken cancellationToken)
    {
        _agentNotifications.RaiseProcessExited(notification.Id, notification.ExitCode, notification.TerminatedByApp);

        return Task.CompletedTask;
    }
}
