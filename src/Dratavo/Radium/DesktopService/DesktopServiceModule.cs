/*
 * Autofac module that registers DrivesService by its own type and ProjectOperationTracker behind
 * IProjectOperationTracker, each as one shared instance per container.
 */
using Autofac;
using Dratavo.Radium.DesktopService.Features.Mods;

namespace Dratavo.Radium.DesktopService
{
    public class DesktopServiceModule : Module
    {
        protected override void Load(ContainerBuilder builder) {
            builder.RegisterType<DrivesService>().SingleInstance();
            builder.RegisterType<ProjectOperationTracker>().As<IProjectOperationTracker>().SingleInstance();
        }
    }
}
