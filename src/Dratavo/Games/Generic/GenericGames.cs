/*
 * Registers generic games with Autofac in one of two ways. Register wires one game's services from
 * options given up front. RegisterConfiguredGames instead adds the single ConfiguredGames cache,
 * which builds each game from its manifest at lookup time. Both paths build the same concrete
 * service classes.
 */
using System;
using Autofac;
using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Prerequisites;
using Dratavo.Domain.Games.Specifications;
using Dratavo.Domain.IO;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Domain.Settings;
using Dratavo.Games.Modloader.Ue4ss;
using Dratavo.Logging;
using Dratavo.Radium.Games;
using Dratavo.Radium.Games.GameInstanceGameAdapters;
using Dratavo.Radium.Games.Instance;

namespace Dratavo.Games.Generic {
    /// <summary>
    /// Registration for the generic game environment.
    /// <para>
    /// One environment serves every game with a manifest, so there is
    /// nothing to register per game.
    /// </para>
    /// </summary>
    public static class GenericGames {
        /// <summary>
        /// Registers one game of the catalogue: its specifications, scanner and adapter, and,
        /// for a UE4SS game, its prerequisites and install hooks.
        /// </summary>
        public static void Register(ContainerBuilder builder, GenericGameOptions options) {
            if (builder == null) throw new ArgumentNullException(nameof(builder));
            if (options == null) throw new ArgumentNullException(nameof(options));

            // The specifications service is built once here and registered as an instance, so
            // every resolve shares it.
            builder.RegisterInstance(new GenericGameSpecificationsService(options)).As<IConcreteGameSpecificationsService>();
            // The scanner is created on first resolve from the container's logger, file system and
            // settings, and is then reused as a single instance.
            builder.Register(c => new GenericProjectFilesScanner(c.Resolve<ILogger>(), c.Resolve<IFileSystemService>(),
                                                                 c.Resolve<ISettingsRepository>(), options))
                   .As<IGameModFilesScanner>().SingleInstance();
            // Without SingleInstance, Autofac's default lifetime applies and each resolve gets a
            // new adapter.
            builder.Register(c => new GenericGameInstanceGameAdapter(options)).As<IClonableGameInstanceGameAdapter>();
            // A game without UE4SS options stops here, with no prerequisites or hooks registered.
            if (options.Ue4ss == null) return;

            builder.Register(c => new Ue4ssPrerequisitesService(c.Resolve<ILogger>(), c.Resolve<IGameInstanceRepository>(),
                                                                c.Resolve<IProjectRepository>(), c.Resolve<IUE4SSManagementService>(),
                                                                options.Ue4ss))
                   .As<IConcreteProjectPrerequisitesService>().SingleInstance();
            builder.Register(c => new Ue4ssInstallOperationHooks(c.Resolve<ILogger>(), c.Resolve<IUE4SSManagementService>(), options.Ue4ss))
                   .As<IConcreteProjectInstallOperationHooks>().SingleInstance();
        }

        public static void RegisterConfiguredGames(ContainerBuilder builder) {
            if (builder == null) throw new ArgumentNullException(nameof(builder));

            // One instance serves both interfaces, so lookups through either one share the same
            // cache.
            builder.RegisterType<ConfiguredGames>()
                   .As<IConfiguredGames>()
                   .As<IConfiguredGameInstanceAdapters>()
                   .SingleInstance();
        }
    }
}
