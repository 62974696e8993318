/*
 * Registers the game's scanner, analyzer, adapter, locale detector, project enabler,
 * specifications and packager with an Autofac container, each exposed through one interface.
 */
using Autofac;
using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Specifications;
using Dratavo.Domain.IO;
using Dratavo.Domain.Modpacks.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Games.Core.Specifications;
using Dratavo.Games.Sims4.Specifications;
using Dratavo.Radium.Games.GameInstanceGameAdapters;
using GameSpecificationsService = Dratavo.Games.Core.Specifications.GameSpecificationsService;

namespace Dratavo.Games.Sims4
{
    /// <summary>
    /// Registers the services for this game. All are singletons except the game instance adapter,
    /// which gives a new instance on each resolve.
    /// </summary>
    public class Sims4Module : Module
    {
        /// <summary>
        /// Autofac calls Load when this module is added to a container builder, before the
        /// container is built.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            // A single shared scanner means its logger, file system service and settings
            // repository are resolved once.
            builder.RegisterType<ModFilesScanner>()
                   .As<IGameModFilesScanner>()
                   .SingleInstance();

            // ModFileAnalyzer keeps only its logger as a field, so one shared instance carries no
            // state from one analysed file to the next.
            builder.RegisterType<ModFileAnalyzer>()
              .As<IGameModFileAnalyzer>()
              .SingleInstance();

            // Because As is given, the adapter resolves only through
            // IClonableGameInstanceGameAdapter and not by its concrete type.
            builder.RegisterType<GameInstanceGameAdapterTheSims4>()
              .As<IClonableGameInstanceGameAdapter>();

            builder.RegisterType<LocaleDetector>()
              .As<ISims4LocaleDetector>()
              .SingleInstance();

            builder.RegisterType<ProjectEnabler>()
              .As<IConcreteProjectEnabler>()
              .SingleInstance();

            // Specifications are created once and tied to this game's id.
            builder.RegisterInstance(new GameSpecificationsService(
                    (GameId)TS4Constants.kTS4GameID,
                    new GameSpecifications()))
                .As<IConcreteGameSpecificationsService>()
                .SingleInstance();

            builder.RegisterType<DeltaDiffPackager>()
                .As<IConcreteDeltaDiffPackager>()
                .SingleInstance();
        }
    }
}
