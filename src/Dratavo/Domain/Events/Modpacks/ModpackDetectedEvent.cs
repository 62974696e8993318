namespace Dratavo.Domain.Events.Modpacks
{
    using MediatR;

    /// <summary>
    /// Represents a <see cref="Modpack"/> detected event.
    /// </summary>
    public class ModpackDetectedEvent : IEvent, INotification {
        public ModpackDetectedEvent(string modpackId) {
            ModpackId = modpackId;
        }

        public string ModpackId { get; }
    }
}
