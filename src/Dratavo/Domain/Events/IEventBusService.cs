namespace Dratavo.Domain.Events
{
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Represents the event bus service.
    /// </summary>
    public interface IEventBusService {
        /// <summary>
        /// Only types that implement IEvent can be published. Callers must await the returned Task
        /// to see when publishing finishes.
        /// </summary>
        Task Publish<TEvent>(TEvent @event, CancellationToken cancellationToken = default)
            where TEvent : IEvent;
    }
}
