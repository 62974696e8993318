/*
 * Immutable MediatR notification for a modpack screenshot: the modpack id, the file path, and a
 * flag set when it was deleted.
 */
namespace Dratavo.Domain.Events.Modpacks
{
    using MediatR;

    public class ModpackScreenshotChangedEvent : IEvent, INotification {
        public ModpackScreenshotChangedEvent(string modpackId, string path, bool deleted) {
            ModpackId = modpackId;
            Path = path;
            Deleted = deleted;
        }

        public string ModpackId { get; }
        public string Path { get; }
        public bool Deleted { get; }
    }
}
