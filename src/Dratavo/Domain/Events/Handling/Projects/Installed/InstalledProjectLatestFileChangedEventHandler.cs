/*
 * Handles a new latest file for an installed project. The installed project event processor
 * applies the change, a log line records it, and then listeners are told the installed project
 * changed. This type also anchors the assembly scan in DomainHandlersModule.
 */
using Dratavo.Domain.Events.Projects.Installed;
using Dratavo.Logging;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Domain.Projects.Processing;
using MediatR;

namespace Dratavo.Domain.Events.Handling.Projects.Installed
{
    public class InstalledProjectLatestFileChangedEventHandler : INotificationHandler<InstalledProjectLatestFileChangedEvent>
    {
        private readonly ILogger _logger;
        private readonly IInstalledProjectEventProcessor _installedProjectEventProcessor;
        private readonly IAgentNotifications _agentNotifications;

        public InstalledProjectLatestFileChangedEventHandler(ILogger logger, IInstalledProjectEventProcessor installedProjectEventProcessor, IAgentNotifications agentNotifications)
        {
            _logger = logger;
            _installedProjectEventProcessor = installedProjectEventProcessor;
            _agentNotifications = agentNotifications;
        }

        public Task Handle(InstalledProjectLatestFileChangedEvent notification, CancellationToken cancellationToken)
        {
            // This runs first, so the log line and the notification happen only if it returns
            // without throwing.
            _installedProjectEventProcessor.LatestFileChanged(notification.InstalledProject, notification.LatestFile);
            
            // The logged file id is read from InstalledProject, not from notification.LatestFile.
            _logger.Info(
                $"Project {notification.InstalledProject.ProjectId} latest file changed to {notification.InstalledProject.LatestFileId}");

            _agentNotifications.RaiseInstalledProjectChanged(notification.InstalledProject.Id);

            return Task.CompletedTask;
        }
    }
}
