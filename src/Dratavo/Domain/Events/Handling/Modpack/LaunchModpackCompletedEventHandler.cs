/*
 * When a modpack launch completes, passes the launched modpack's id to RaiseModpackLaunched on the
 * agent notifications service. No other field of the event is used, and nothing is awaited.
 */
using Dratavo.Domain.Events.Modpacks;
using MediatR;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Domain.Events.Handling.Modpack
{
    public class LaunchModpackCompletedEventHandler : INotificationHandler<LaunchModpackCompletedEvent>
    {
        private readonly IAgentNotifications _agentNotifications;

        public LaunchModpackCompletedEventHandler(IAgentNotifications agentNotifications)
        {
            _agentNotifications = agentNotifications;
        }

        public Task Handle(LaunchModpackCompletedEvent notification, CancellationToken cancellationToken)
        {
            _agentNotifications.RaiseModpackLaunched(notification.ModpackId);

            return Task.CompletedTask;
        }
    }
}
