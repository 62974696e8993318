/*
 * Registers the plugin's application services with Autofac and pulls in the registrations of other
 * feature modules. Almost every type is a single shared instance for the container's lifetime.
 * Some services are exposed only through an interface, others only as their concrete class. One
 * registration also publishes its instance through a static setter as soon as the container is
 * built.
 */
using Autofac;
using Dratavo.Domain.Services;
using Dratavo.Domain.Settings;
using Dratavo.Games.Minecraft;
using Dratavo.Plugin.App.Services;
using Dratavo.Platform.Adapter;
using Dratavo.Radium;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Core;
using Dratavo.Radium.DesktopService;
using Dratavo.Radium.Mods;

namespace Dratavo.Plugin.App
{
    internal class GarreVikModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Registered without an interface, so consumers must ask for the concrete class.
            builder.RegisterType<GarreVikWrapper>().SingleInstance();
            builder.RegisterType<ModSettingsService>().As<IModSettingsService>().SingleInstance();
            builder.RegisterType<InitializationService>().As<IInitializationService>().SingleInstance();
            builder.RegisterType<TwitchMigration>().As<ITwitchMigration>().SingleInstance();
            builder.RegisterType<BasePeriodicTaskImplementation>().SingleInstance();
            builder.RegisterType<PeriodicTasks>().SingleInstance();
            
            builder.RegisterType<GameInstanceInitializationService>().As<IGameInstanceInitializationService>().SingleInstance();
            builder.RegisterType<ModpackInstanceInitializationService>().As<IModpackInstanceInitializationService>().SingleInstance();
            builder.RegisterType<DatabaseInitializationService>().As<IDatabaseInitializationService>().SingleInstance();

            // Nested modules load into this same builder; if two of them register one service,
            // Autofac resolves the last registration by default.
            builder.RegisterModule<MinecraftModule>();
            builder.RegisterModule<RadiumModule>();
            builder.RegisterModule<CommonModule>();
            builder.RegisterModule<ModsModule>();
            builder.RegisterModule<PlatformAdapterModule>();
            builder.RegisterModule<DesktopServiceModule>();
            builder.RegisterModule<GamesModule>();
            builder.RegisterModule<DomainModule>();
            // AutoActivate creates this instance when the container is built, and OnActivated
            // passes it to SetInstance then, so static callers can reach it without resolving it
            // first.
            builder.RegisterType<BadServiceLocator>().SingleInstance().AutoActivate().OnActivated(e => BadServiceLocator.SetInstance(e.Instance));
            // Exposed only as IModPeriodicTasks; resolving the concrete class will fail.
            builder.RegisterType<AddonsPeriodicTasks>().As<IModPeriodicTasks>().SingleInstance();
        }
    }
}
