/*
 * Registers the adapter factory as one instance under all the interfaces it implements. It also
 * registers the default, Minecraft Dungeons and Stardew Valley modules, whose adapters the factory
 * collects by GameId.
 */
using Autofac;
using Dratavo.Radium.Games.Adapters.Default;
using Dratavo.Radium.Games.Adapters.MinecraftDungeons;

namespace Dratavo.Radium.Games.Adapters
{
    internal class GameAdapterModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<GameAdapterFactory>().AsImplementedInterfaces().SingleInstance();
            
            builder.RegisterModule<DefaultModule>();
            builder.RegisterModule<MinecraftDungeonsModule>();
            builder.RegisterModule<StardewValley.StardewModule>();
        }
    }
}
