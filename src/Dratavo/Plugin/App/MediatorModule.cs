using System;
using System.Linq;
using System.Reflection;
using Autofac;
using Dratavo.Plugin.API.Handlers;
using MediatR;
using MediatR.Pipeline;

namespace Dratavo.Plugin.App
{
    /// <summary>
    /// Modular for MediatR's core functionality.
    /// </summary>
    internal class MediatorModule : Autofac.Module
    {
        /// <summary>
        /// Registers the MediatR handlers of this assembly.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            // Every concrete type in the handler assembly that closes one of these open generics
            // is registered under all of its interfaces. Handlers must live in the same assembly
            // as InitRequestHandler to be found.
            // Types that can't load (ones naming WPF assemblies, absent under Mono) are skipped.
            var assembly = typeof(InitRequestHandler).GetTypeInfo().Assembly;
            Type[] types;
            try { types = assembly.GetTypes(); }
            catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(t => t != null).ToArray(); }

            foreach (var handlerType in new[] { typeof(IRequestHandler<,>), typeof(IRequestExceptionHandler<,,>), typeof(IRequestExceptionAction<,>), typeof(INotificationHandler<>)})
            {
                builder.RegisterTypes(types)
                    .Where(t => t.Namespace == null || !t.Namespace.StartsWith(typeof(Dratavo.Domain.Events.Handling.DomainHandlersModule).Namespace))
                    .AsClosedTypesOf(handlerType)
                    .AsImplementedInterfaces();
            }
        }
    }
}
