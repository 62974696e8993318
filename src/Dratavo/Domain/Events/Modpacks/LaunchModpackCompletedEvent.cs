namespace Dratavo.Domain.Events.Modpacks
{
    using MediatR;

    /// <summary>
    /// Represents a <see cref="Modpack"/> launched event.
    /// </summary>
    public class LaunchModpackCompletedEvent : IEvent, INotification {
        public LaunchModpackCompletedEvent(string modpackId) {
            ModpackId = modpackId;
        }

        public string ModpackId { get; }
    }
}
