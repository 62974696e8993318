/*
 * MediatR notification carrying one IModInstance, fixed at construction and exposed through a
 * read-only property.
 */
using Dratavo.Domain.Events;
using Dratavo.Domain.Mods;
using MediatR;

namespace Dratavo.Domain.Events.Mods
{
    public class ModInstallationCompletedEvent : IEvent, INotification
    {
        public ModInstallationCompletedEvent(IModInstance modInstance)
        {
            ModInstance = modInstance;
        }

        public IModInstance ModInstance { get; }
    }
}
