/*
 * Registers the game's prerequisites, install hooks, mod file scanner, specifications service and
 * game adapter with Autofac, each exposed only through its interface so callers resolve them by
 * that interface rather than by the concrete type.
 */
namespace Dratavo.Games.Subnautica2;

using Autofac;
using Dratavo.Domain.Games.Prerequisites;
using Dratavo.Domain.Games.Specifications;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Games.Core;
using Dratavo.Games.Subnautica2.Install;
using Dratavo.Games.Subnautica2.Specifications;
using GameSpecificationsService = Dratavo.Games.Subnautica2.Specifications.GameSpecificationsService;
using Dratavo.Radium;
using Radium.Games.GameInstanceGameAdapters;

/// <summary>
/// Services are singletons; the adapter is registered per resolve because it serves as a prototype
/// that is cloned per game instance.
/// </summary>
public class Subnautica2Module : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<ProjectPrerequisitesService>()
            .As<IConcreteProjectPrerequisitesService>()
            .SingleInstance();

        builder.RegisterType<ProjectInstallOperationHooks>()
            .As<IConcreteProjectInstallOperationHooks>()
            .SingleInstance();

        // Unlike the other services, the scanner is exposed through the shared scanner interface
        // rather than a concrete-service one.
        builder.RegisterType<ProjectFilesScanner>()
            .As<IGameModFilesScanner>()
            .SingleInstance();

        builder.RegisterType<GameSpecificationsService>()
            .As<IConcreteGameSpecificationsService>()
            .SingleInstance();

        // Autofac can only use the public parameterless constructor, so the resolved adapter has
        // no game instance until Clone is called on it.
        builder.RegisterType<GameInstanceGameAdapterSubnautica2>()
            .As<IClonableGameInstanceGameAdapter>();
    }
}
