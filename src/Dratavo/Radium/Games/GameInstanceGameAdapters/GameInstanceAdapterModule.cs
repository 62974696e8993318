/*
 * Registers the two game-specific adapters under IClonableGameInstanceGameAdapter, so the factory,
 * which is also registered here, receives both as a sequence and builds prototypes from them.
 */
using Autofac;
using Dratavo.Radium.Games.GameInstanceGameAdapters.Civilization6;
using Dratavo.Radium.Games.GameInstanceGameAdapters.MinecraftDungeons;

namespace Dratavo.Radium.Games.GameInstanceGameAdapters
{
    internal class GameInstanceAdapterModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<GameInstanceGameAdapterMinecraftDungeons>().As<IClonableGameInstanceGameAdapter>();
            builder.RegisterType<GameInstanceGameAdapterCiv6>().As<IClonableGameInstanceGameAdapter>();

            builder.RegisterType<GameInstanceGameAdapterFactory>();
        }
    }
}
