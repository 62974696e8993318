/*
 * Registers DefaultGameLauncher, whose GameId is Unknown, as a shared IGameLauncher, which
 * supplies the fallback GameAdapterFactory requires.
 */
using Autofac;
using Dratavo.Domain.Games.Launch;

namespace Dratavo.Radium.Games.Adapters.Default
{
    internal class DefaultModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<DefaultGameLauncher>().As<IGameLauncher>().SingleInstance();
        }
    }
}
