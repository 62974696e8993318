namespace Dratavo.Domain.Events.Modpacks
{
    using MediatR;

    /// <summary>
    /// Represents a <see cref="Modpack"/> changed event.
    /// </summary>
    public class ModpackChangedEvent : IEvent, INotification {
        public ModpackChangedEvent(string modpackId) {
            ModpackId = modpackId;
        }

        public string ModpackId { get; }
    }
}
