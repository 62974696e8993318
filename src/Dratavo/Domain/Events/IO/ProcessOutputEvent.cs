/*
 * Immutable MediatR notification carrying one piece of process output text, the integer id it
 * belongs to, and an IsError flag.
 */
namespace Dratavo.Domain.Events.IO
{
    using MediatR;

    public class ProcessOutputEvent : IEvent, INotification {
        public ProcessOutputEvent(int id, string data, bool isError) {
            Id = id;
            Data = data;
            IsError = isError;
        }

        public int Id { get; }
        public string Data { get; }
        public bool IsError { get; }
    }
}
