using MediatR;

namespace Dratavo.Domain.Events
{
    /// <summary>
    /// A domain event. It is a MediatR notification, so publishing it through
    /// <see cref="IEventBusService"/> reaches every registered handler.
    /// </summary>
    public interface IEvent : INotification
    {
    }
}
