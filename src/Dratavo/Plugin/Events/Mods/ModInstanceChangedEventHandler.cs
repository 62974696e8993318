/*
 * Forwards MediatR ModInstanceChangedEvent notifications to the installed-addon delegate, passing
 * the mod as an AddonInstance with the event's reason. The work is synchronous, so it returns an
 * already-completed task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Domain.Events.Mods;
using Dratavo.Radium.Addons;
using MediatR;

namespace Dratavo.Plugin.Events.Mods
{
    public class ModInstanceChangedEventHandler : INotificationHandler<ModInstanceChangedEvent>
    {
        private readonly IInstalledAddonDatabaseDelegate _callback;
        
        public ModInstanceChangedEventHandler(IInstalledAddonDatabaseDelegate callback) 
        {
            _callback = callback;
        }

        
        public Task Handle(ModInstanceChangedEvent notification, CancellationToken cancellationToken)
        {
            // A null Mod, or one that is not an AddonInstance, fails this type check and throws
            // before the delegate is called.
            if (!(notification.Mod is AddonInstance mod))
            {
                throw new InvalidOperationException("ModInstanceChangedEvent invalid Mod object. Object must be of type AddonInstance");
            }
            
            _callback.OnAddonInstanceUpdated(mod, notification.Reason);
            
            return Task.CompletedTask;
        }
    }
}
