using System;
using System.Threading;
using System.Threading.Tasks;

using MediatR;

using Dratavo.Domain.Events.Mods;
using Dratavo.Radium.Addons;

namespace Dratavo.Plugin.Events.Project;

/// <summary>
/// Mod instance changed event handler. Called when a mod instance is updated
/// </summary>
public class ModInstanceChangedEventHandler : INotificationHandler<ModInstanceChangedEvent>
{
    private readonly IInstalledAddonDatabaseDelegate _callback;

    /// <summary>
    /// Creates a new <see cref="ModInstanceChangedEventHandler" />
    /// </summary>
    public ModInstanceChangedEventHandler(IInstalledAddonDatabaseDelegate callback)
    {
        _callback = callback;
    }

    /// <summary>
    /// Handles the ModInstanceChangedEvent
    /// </summary>
    /// <exception cref="InvalidOperationException"></exception>
    public Task Handle(ModInstanceChangedEvent notification, CancellationToken cancellationToken)
    {
        // Only AddonInstance objects can be passed to the callback; any other mod type, or null,
        // throws before anything is reported.
        if (notification.Mod is not AddonInstance modInstance)
        {
            throw new InvalidOperationException("ModInstanceChangedEvent invalid Mod object. Object must be of type AddonInstance");
        }

        // The change reason is forwarded unchanged with the instance.
        _callback.OnAddonInstanceUpdated(modInstance, notification.Reason);

        return Task.CompletedTask;
    }
}
