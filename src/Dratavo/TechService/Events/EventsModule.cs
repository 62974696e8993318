/*
 * Autofac module that wires MediatR. It registers one Mediator per lifetime scope, a single
 * EventBusService over it, and a ServiceFactory delegate that resolves handler types from the
 * container.
 */
using Autofac;
using Dratavo.Domain.Events;
using MediatR;

namespace Dratavo.TechService.Events
{
    internal class EventsModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<Mediator>()
                .As<IMediator>()
                .InstancePerLifetimeScope();

            builder.RegisterType<EventBusService>()
                .As<IEventBusService>()
                .SingleInstance();

            builder.Register<ServiceFactory>(context =>
            {
                // The context passed to the lambda is only valid during this resolve, so a
                // resolved IComponentContext is captured for later handler lookups.
                var c = context.Resolve<IComponentContext>();
                return t => c.Resolve(t);
            });
        }
    }
}
