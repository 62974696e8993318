/*
 * Registers the Solarpunk mod file scanner, specifications service and game adapter with the
 * Autofac container.
 */
using Autofac;
using Dratavo.Domain.Games.Specifications;
using Dratavo.Domain.Projects.Files;
using Dratavo.Games.Solarpunk.Specifications;
using GameSpecificationsService = Dratavo.Games.Solarpunk.Specifications.GameSpecificationsService;
using Dratavo.Radium.Games.GameInstanceGameAdapters;

namespace Dratavo.Games.Solarpunk
{
    public class SolarpunkModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // The scanner and the specifications service are shared single instances. The adapter
            // is created per dependency, and each resolved adapter is a prototype whose Clone
            // builds the working instances.
            builder.RegisterType<ProjectFilesScanner>().As<IGameModFilesScanner>().SingleInstance();
            builder.RegisterType<GameSpecificationsService>().As<IConcreteGameSpecificationsService>().SingleInstance();
            builder.RegisterType<GameInstanceGameAdapterSolarpunk>().As<IClonableGameInstanceGameAdapter>();
        }
    }
}
