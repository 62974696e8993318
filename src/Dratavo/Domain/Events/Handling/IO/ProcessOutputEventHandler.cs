/*
 * Relays process output to the agent notifications service. For each event the process Id, the
 * Data received and its IsError flag are passed on, with no buffering or filtering here.
 */
using Dratavo.Domain.Events.IO;
using MediatR;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Domain.Events.Handling.IO;

internal class ProcessOutputEventHandler : INotificationHandler<ProcessOutputEvent>
{
    private readonly IAgentNotifications _agentNotifications;
    public ProcessOutputEventHandler(IAgentNotifications agentNotifications)
    {
        _agentNotifications = agentNotifications;
    }
    public Task Handle(ProcessOutputEvent notification, CancellationToken cancellationToken)
    {
        _agentNotifications.RaiseProcessOutputReceived(notification.Id, notification.Data, notification.IsError);

        return Task.CompletedTask;
    }
}
