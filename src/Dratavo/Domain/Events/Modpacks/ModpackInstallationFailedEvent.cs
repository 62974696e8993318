/*
 * Immutable MediatR notification for a failed modpack installation: an error message plus optional
 * identifiers.
 */
namespace Dratavo.Domain.Events.Modpacks
{
    using MediatR;

    public class ModpackInstallationFailedEvent : IEvent, INotification {
        /// <summary>
        /// Only the message is required; project id, reason and instance id default to null, so
        /// subscribers must allow for their absence.
        /// </summary>
        public ModpackInstallationFailedEvent(string errorMessage, int? projectId = null, string errorReason = null, string instanceId = null) {
            ErrorMessage = errorMessage;
            ProjectId = projectId;
            ErrorReason = errorReason;
            InstanceId = instanceId;
        }

        public string ErrorMessage { get; }
        public int? ProjectId { get; }
        public string ErrorReason { get; }
        public string InstanceId { get; }
    }
}
