/*
 * Registers the Palworld services with Autofac so the container resolves them through the shared
 * domain interfaces. The first four are SingleInstance, so one object is shared per container. The
 * game adapter has no lifetime call, so Autofac's default hands out a new instance on each
 * resolve.
 */
using Dratavo.Games.Palworld.Specifications;
using Autofac;
using Dratavo.Radium.Games.GameInstanceGameAdapters;

namespace Dratavo.Games.Palworld
{
    public class PalworldModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Register ProjectPrerequisitesService
            builder.RegisterType<ProjectPrerequisitesService>().As<Domain.Games.Prerequisites.IConcreteProjectPrerequisitesService>().SingleInstance();

            // Register ProjectInstallOperationHooks
            builder.RegisterType<ProjectInstallOperationHooks>().As<Domain.Projects.IConcreteProjectInstallOperationHooks>().SingleInstance();

            // Register ProjectFilesScanner
            builder.RegisterType<ProjectFilesScanner>().As<Domain.Projects.Files.IGameModFilesScanner>().SingleInstance();

            // Register GameSpecificationsService
            builder.RegisterType<GameSpecificationsService>().As<Domain.Games.Specifications.IConcreteGameSpecificationsService>().SingleInstance();

            // Register GameInstanceGameAdapter
            builder.RegisterType<GameInstanceGameAdapterPalworld>().As<IClonableGameInstanceGameAdapter>();
        }
    }
}
