/*
 * Turns a mod-instance change notification from MediatR into an agent notification. The mod must
 * be an AddonInstance that the installed-mod mapper can map; otherwise nothing is sent. The work
 * runs synchronously and completes the task at once.
 */
using Dratavo.Logging;
using Dratavo.AppService.Mods;
using Dratavo.Domain.Events;
using Dratavo.Domain.Events.Projects;
using Dratavo.Radium.Addons;
using MediatR;
using System;
using System.Threading;
using Sentry;
using System.Threading.Tasks;

namespace Dratavo.Plugin.Events.Projects
{
    public class ModInstanceChangedEventHandler : INotificationHandler<ModInstanceChangedEvent>
    {
        private readonly ILogger _logger;
        private readonly IInstalledModMapper _installedModMapper;
        private readonly IAgentNotifications _agentNotifications;
        public ModInstanceChangedEventHandler(ILogger logger, IInstalledModMapper installedModMapper, IAgentNotifications agentNotifications)
        {
            _logger = logger;
            _installedModMapper = installedModMapper;
            _agentNotifications = agentNotifications;
        }

        public Task Handle(ModInstanceChangedEvent notification, CancellationToken cancellationToken)
        {
            // Any other mod type throws here rather than being skipped, so MediatR surfaces the
            // failure to the publisher.
            var mod = notification.Mod as AddonInstance ?? throw new InvalidOperationException("ModInstanceChangedEvent invalid Mod object. Object must be of type AddonInstance");
            // The mapped result is used only as a check and is then discarded. A null result means
            // the mod has no installed project to report, so the notification is dropped with a
            // warning.
            if(_installedModMapper.Map(mod) is null)
            {
                _logger.Warn("Aborting ProjectInstanceChanged event publish. Project instance is null");
                return Task.CompletedTask;
            }
            // Passes the original notification object, not the mapped result.
            _agentNotifications.RaiseProjectInstanceChanged(notification.Mod);

            return Task.CompletedTask;
        }
    }
}
