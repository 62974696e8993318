/*
 * Registers the foreground window detector and the excluded paths repository with Autofac as
 * single shared instances, so every consumer of either interface gets the same object for the
 * container's lifetime.
 */
using Autofac;
using Dratavo.Platform.Adapter.Detection;
using Dratavo.Platform.Adapter.ForegroundDetection;

namespace Dratavo.Platform.Adapter
{
    /// <summary>
    /// Registers the platform adapter's services.
    /// </summary>
    public class PlatformAdapterModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<ForegroundWindowDetector>().As<IForegroundWindowDetector>().SingleInstance();
            builder.RegisterType<ExcludedPathsRepository>().As<IExcludedPathsRepository>().SingleInstance();
        }
    }
}
