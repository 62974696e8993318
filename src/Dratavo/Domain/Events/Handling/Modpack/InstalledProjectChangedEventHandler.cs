/*
 * Relays an installed project change to the agent notifications service by its Id alone.
 * InstalledProjectLatestFileChangedEventHandler also makes the same RaiseInstalledProjectChanged
 * call after it processes a new latest file.
 */
using Dratavo.Domain.Events.Modpacks;
using MediatR;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Domain.Events.Handling.Modpack
{
    internal class InstalledProjectChangedEventHandler : INotificationHandler<InstalledProjectChangedEvent>
    {
        private readonly IAgentNotifications _agentNotifications;

        public InstalledProjectChangedEventHandler(IAgentNotifications agentNotifications)
        {
            _agentNotifications = agentNotifications;
        }

        public Task Handle(InstalledProjectChangedEvent notification, CancellationToken cancellationToken)
        {
            _agentNotifications.RaiseInstalledProjectChanged(notification.Id);

            return Task.CompletedTask;
        }
    }
}
