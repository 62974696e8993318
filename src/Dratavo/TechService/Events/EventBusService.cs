/*
 * Implements the domain event bus by handing each published event to MediatR's Publish, which
 * dispatches it to the registered notification handlers with the given cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Domain.Events;
using MediatR;

namespace Dratavo.TechService.Events
{
    public class EventBusService : IEventBusService
    {
        private readonly IMediator _mediator;

        public  EventBusService(IMediator mediator)
        {
            _mediator = mediator;
        }

        Task IEventBusService.Publish<TEvent>(TEvent @event, CancellationToken cancellationToken) => _mediator.Publish(@event, cancellationToken);
    }
}
