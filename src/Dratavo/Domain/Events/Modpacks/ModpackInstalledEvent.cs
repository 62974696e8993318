/*
 * Immutable MediatR notification for a completed modpack installation, with game, operation and
 * modpack ids, a display name and a thumbnail URL.
 */
namespace Dratavo.Domain.Events.Modpacks
{
    using MediatR;

    public class ModpackInstalledEvent : IEvent, INotification {
        /// <summary>
        /// Project and file ids are nullable while the game id is not, so subscribers must handle a
        /// modpack reported with no project or file id.
        /// </summary>
        public ModpackInstalledEvent(int gameId, string operationId, string modpackId, int? projectId, int? fileId, string name, string thumbnailUrl) {
            GameId = gameId;
            OperationId = operationId;
            ModpackId = modpackId;
            ProjectId = projectId;
            FileId = fileId;
            Name = name;
            ThumbnailUrl = thumbnailUrl;
        }

        public int GameId { get; }
        public string OperationId { get; }
        public string ModpackId { get; }
        public int? ProjectId { get; }
        public int? FileId { get; }
        public string Name { get; }
        public string ThumbnailUrl { get; }
    }
}
