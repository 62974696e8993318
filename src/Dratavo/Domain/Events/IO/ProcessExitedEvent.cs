/*
 * Immutable MediatR notification for a process ending: its integer id, a nullable exit code, and a
 * flag that defaults to false.
 */
namespace Dratavo.Domain.Events.IO
{
    using MediatR;

    public class ProcessExitedEvent : IEvent, INotification {
        public ProcessExitedEvent(int id, int? exitCode, bool terminatedByApp = false) {
            Id = id;
            ExitCode = exitCode;
            TerminatedByApp = terminatedByApp;
        }

        public int Id { get; }
        public int? ExitCode { get; }
        public bool TerminatedByApp { get; }
    }
}
