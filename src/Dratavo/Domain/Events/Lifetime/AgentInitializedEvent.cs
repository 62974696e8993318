namespace Dratavo.Domain.Events.Lifetime
{
    using MediatR;

    /// <summary>
    /// Represents an agent initialized event.
    /// </summary>
    public class AgentInitializedEvent : IEvent, INotification {

    }
}
