namespace Dratavo.Domain.Events.Projects
{
    using MediatR;
    using Dratavo.Domain.Projects;

    /// <summary>
    /// Represents a Mod Installation Completed event.
    /// </summary>
    public class ModInstallationCompletedEvent : IEvent, INotification {
        /// <summary>
        /// Raised once the given mod instance has finished installing; the instance is stored
        /// exactly as passed in, with no checks applied.
        /// </summary>
        public ModInstallationCompletedEvent(IModInstance modInstance) {
            ModInstance = modInstance;
        }

        public IModInstance ModInstance { get; }
    }
}
