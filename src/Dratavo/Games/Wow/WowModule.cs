/*
 * Registers this game's services with Autofac. The adapter keeps the default per-dependency
 * lifetime, so each resolution builds a new prototype. The packager, environment repository and
 * flavor detector are single shared instances, which keeps the repository's once-parsed overrides.
 * The specifications service is registered as a ready-made instance.
 */
using Autofac;
using Dratavo.Domain.Games.Specifications;
using Dratavo.Domain.IO;
using Dratavo.Games.Core.Specifications;
using Dratavo.Games.Wow.Specifications;
using Dratavo.Games.Wow.Versions;
using GameSpecificationsService = Dratavo.Games.Core.Specifications.GameSpecificationsService;
using Dratavo.Radium.Games.GameInstanceGameAdapters;
using Dratavo.Domain.Games;
namespace Dratavo.Games.Wow
{
	public class WowModule : Module
	{
		protected override void Load(ContainerBuilder builder)
		{
			builder.RegisterType<GameInstanceGameAdapterWoW>().As<IClonableGameInstanceGameAdapter>();
			builder.RegisterInstance(new GameSpecificationsService(GameId.WorldOfWarcraft, new GameSpecifications())).As<IConcreteGameSpecificationsService>().SingleInstance();
			builder.RegisterType<DeltaDiffPackager>().As<IConcreteDeltaDiffPackager>().SingleInstance();
			builder.RegisterType<ClientEnvironmentsRepository>().As<IClientEnviromentsRepository>().SingleInstance();
			builder.RegisterType<WoWGameVersionFlavorDetection>().As<IGameVersionFlavorDetector>().SingleInstance();
		}
	}
}
