namespace Dratavo.Domain.Events.Modpacks
{
    using MediatR;
    using Dratavo.Domain.Projects.Files;

    /// <summary>
    /// Represents an installed project changed event.
    /// </summary>
    public class InstalledProjectChangedEvent : IEvent, INotification {
        public InstalledProjectChangedEvent(string id) {
            Id = id;
        }

        public string Id { get; }
    }
}
