/*
 * Relays a modpack change to the agent notifications service by ModpackId only. No other detail of
 * the change is passed on, and the handler finishes synchronously.
 */
using Dratavo.Domain.Events.Modpacks;
using MediatR;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Domain.Events.Handling.Modpack
{
    internal class ModpackChangedEventHandler : INotificationHandler<ModpackChangedEvent>
    {
        private readonly IAgentNotifications _agentNotifications;

        public ModpackChangedEventHandler(IAgentNotifications agentNotifications)
        {
            _agentNotifications = agentNotifications;
        }
        
        public Task Handle(ModpackChangedEvent notification, CancellationToken cancellationToken)
        {
            _agentNotifications.RaiseModpackChanged(notification.ModpackId);

            return Task.CompletedTask;
        }
    }
}
