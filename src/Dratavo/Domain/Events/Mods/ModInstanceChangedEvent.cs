/*
 * MediatR notification pairing a mod, typed only as object, with an array of change reasons.
 */
using Dratavo.Domain.Mods;
using MediatR;

namespace Dratavo.Domain.Events.Mods
{
    public class ModInstanceChangedEvent : IEvent, INotification
    {
        /// <summary>
        /// Because of params, callers may list any number of reasons, and passing none gives an
        /// empty array.
        /// </summary>
        public ModInstanceChangedEvent(object mod, params InstalledModChangedReason[] reason)
        {
            Mod = mod;
            Reason = reason;
        }

        public object Mod { get; }
        public InstalledModChangedReason[] Reason { get; }
    }
}
