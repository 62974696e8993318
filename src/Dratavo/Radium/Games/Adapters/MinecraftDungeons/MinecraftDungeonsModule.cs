/*
 * Registers the Minecraft Dungeons path finders behind their interfaces, and its detector and
 * launcher as IGameDetector and IGameLauncher, all as single instances. GameAdapterFactory then
 * picks up the detector and launcher under GameId.MinecraftDungeons.
 */
using Autofac;
using Dratavo.Domain.Games.Detection;
using Dratavo.Domain.Games.Launch;
using Dratavo.Domain.Projects.Files;

namespace Dratavo.Radium.Games.Adapters.MinecraftDungeons
{
    internal class MinecraftDungeonsModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<MinecraftDungeonsLauncherGamePathFinder>().As<IMinecraftDungeonsLauncherGamePathFinder>().SingleInstance();
            builder.RegisterType<MinecraftDungeonsSteamGamePathFinder>().As<IMinecraftDungeonsSteamGamePathFinder>().SingleInstance();
            builder.RegisterType<MinecraftDungeonsGameDetector>().As<IGameDetector>().SingleInstance();
            builder.RegisterType<MinecraftDungeonsGameLauncher>().As<IGameLauncher>().SingleInstance();
        }
    }
}
