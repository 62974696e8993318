/*
 * Registers MediatR handlers with Autofac by scanning the assembly that holds
 * InstalledProjectLatestFileChangedEventHandler. Each of the four open generic handler interfaces
 * gets its own scan. A scan keeps types whose namespace starts with this module's namespace and
 * that close that interface, and exposes them under all the interfaces they implement.
 */
using System;
using System.Linq;
using System.Reflection;
using Autofac;
using MediatR;
using MediatR.Pipeline;

namespace Dratavo.Domain.Events.Handling
{
    public class DomainHandlersModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            var handlers = new[]
            {
                typeof(IRequestHandler<,>),
                typeof(IRequestExceptionHandler<,,>),
                typeof(IRequestExceptionAction<,>),
                typeof(INotificationHandler<>),
            };

            // Types that can't load (ones naming WPF assemblies, absent under Mono) are skipped.
            var assembly = typeof(Projects.Installed.InstalledProjectLatestFileChangedEventHandler).GetTypeInfo().Assembly;
            Type[] types;
            // GetTypes throws ReflectionTypeLoadException when some types fail to load. Its Types
            // array holds null where those types would be, and the nulls are filtered out.
            try { types = assembly.GetTypes(); }
            catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(t => t != null).ToArray(); }

            foreach (var handler in handlers)
            {
                builder.RegisterTypes(types)
                        .Where(t => t.Namespace != null && t.Namespace.StartsWith(typeof(DomainHandlersModule).Namespace))
                        .AsClosedTypesOf(handler)
                        .AsImplementedInterfaces();   
            }
        }
    }
}
