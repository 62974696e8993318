/*
 * Registers this adapter's launcher, config service and INI loader with Autofac, each as a single
 * shared instance.
 */
using Autofac;
using Dratavo.Domain.Games.Launch;
using Dratavo.Radium.Games.Adapters.ChimeraSquad.Config;

namespace Dratavo.Radium.Games.Adapters.ChimeraSquad
{
    internal class ChimeraSquadModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // The launcher is resolvable only as IGameLauncher. IniFileLoader supplies the
            // IConfigFileLoader that the config service constructor needs.
            builder.RegisterType<ChimeraSquadGameLauncher>().As<IGameLauncher>().SingleInstance();
            builder.RegisterType<ChimeraSquadConfigService>().As<IChimeraSquadConfigService>().SingleInstance();
            builder.RegisterType<IniFileLoader>().As<Config.IConfigFileLoader>().SingleInstance();
        }
    }
}
