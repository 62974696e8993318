/*
 * MediatR notification carrying an untyped mod object and the list of reasons it changed.
 */
namespace Dratavo.Domain.Events.Projects
{
    using MediatR;
    using Dratavo.Domain.Projects;

    /// <summary>
    /// Represents the a mod instance changed event.
    /// </summary>
    public class ModInstanceChangedEvent : IEvent, INotification {
        /// <summary>
        /// Because of params, callers may list any number of reasons; when none are listed, Reason
        /// is an empty array.
        /// </summary>
        public ModInstanceChangedEvent(object mod, params InstalledModChangedReason[] reason) {
            Mod = mod;
            Reason = reason;
        }

        public object Mod { get; }
        public InstalledModChangedReason[] Reason { get; }
    }
}
