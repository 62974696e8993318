/*
 * Registers two singletons with Autofac: the file version extractor, and a specifications service
 * that pairs default game specifications with a GameId made by casting -1.
 */
using Autofac;
using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Specifications;
using Dratavo.Games.Core.Specifications;

namespace Dratavo.Games.Core
{
    public class CoreModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // The instance is built here once, so every resolution of the interface gets this same
            // object.
            builder.RegisterInstance(new Specifications.GameSpecificationsService(unchecked((GameId)(-1)), new DefaultGameSpecifications()))
                .As<IConcreteGameSpecificationsService>().SingleInstance();
            builder.RegisterType<GameFileVersionExtractor>().As<Dratavo.Domain.Games.Instance.IGameFileVersionExtractor>().SingleInstance();
        }
    }
}
