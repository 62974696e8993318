/*
 * Immutable MediatR notification for the end of a modpack delete operation, keyed by modpack id,
 * project id and operation id, with an optional error message.
 */
namespace Dratavo.Domain.Events.Modpacks
{
    using MediatR;
    using Dratavo.Domain.Operation;
    using Dratavo.Domain.Projects.Operation;

    public class DeleteModpackCompletedEvent : IEvent, INotification {
        public DeleteModpackCompletedEvent(string modpackId, int modpackProjectId, string operationId, OperationCompletionReason reason,
            string errorMessage = null) {
            ModpackId = modpackId;
            ModpackProjectId = modpackProjectId;
            OperationId = operationId;
            // The enum is kept by name through ToString, so subscribers see text such as
            // "Successful" rather than a number.
            Reason = reason.ToString();
            ErrorMessage = errorMessage;
        }

        public string ModpackId { get; }
        public int ModpackProjectId { get; }
        public string OperationId { get; }
        public string Reason { get; }
        public string ErrorMessage { get; }
    }
}
