/*
 * Wires the games feature into an Autofac container: Load adds each games, Steam, scan and
 * prerequisite type under its interface, then pulls in two adapter modules whose registrations
 * join the same builder.
 */
using Autofac;
using Dratavo.Domain.Games.Detection;
using Dratavo.Domain.Games.Instance;
using Dratavo.Domain.Games.Launch;
using Dratavo.Domain.Games.Prerequisites;
using Dratavo.Radium.Games.Adapters;
using Dratavo.Radium.Games.GameInstanceGameAdapters;
using Dratavo.Radium.Games.Instance;
using Dratavo.Radium.Games.Services.Implementations;
using Dratavo.Radium.Games.Steam;

namespace Dratavo.Radium.Games
{
    /// <summary>
    /// Registers the game instance repository and the services over it (instances, scans, game
    /// detection and launching), each as one shared instance, and the game adapter modules.
    /// </summary>
    public class GamesModule : Module
    {
        /// <summary>
        /// Autofac calls this when the module is registered; where two registrations expose the
        /// same service, the later one wins by default.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<GameInstanceRepository>().As<IGameInstanceRepository>().SingleInstance();
            builder.RegisterType<GameInstanceService>().As<IGameInstanceService>().SingleInstance();
            builder.RegisterType<GameInstanceScanService>().As<IGameInstanceScanService>().SingleInstance();
            builder.RegisterType<GameDetectionService>().As<IGameDetectionService>().SingleInstance();
            builder.RegisterType<GameLaunchService>().As<IGameLaunchService>().SingleInstance();
            // Registered without As, so GameService resolves only by its concrete type.
            builder.RegisterType<GameService>().SingleInstance();
            builder.RegisterType<SteamService>().As<ISteamService>().SingleInstance();
            builder.RegisterType<SteamGamePathRepository>().As<ISteamGamePathRepository>().SingleInstance();
            builder.RegisterType<SteamGamePathExtractor>().As<ISteamGamePathExtractor>().SingleInstance();
            builder.RegisterType<Detection.ScanFoldersResolver>().As<IScanFoldersResolver>().SingleInstance();
            builder.RegisterType<AddonScan.AddonsScanService>().As<AddonScan.IAddonsScanService>().SingleInstance();
            builder.RegisterType<GamePrerequisitesInstallService>().As<IGamePrerequisitesInstallService>().SingleInstance();
            // Each nested module runs its own Load against this builder.
            builder.RegisterModule<GameAdapterModule>();
            builder.RegisterModule<GameInstanceAdapterModule>();
        }
    }
}
