/*
 * Resolves the app's full games and domain modules, with every outside service mocked, and checks
 * what they register. Every listed game must appear through an adapter or its own specifications,
 * and no other game may appear. The specifications lookup must hand back a game's own object, or
 * the single default one, and the game with an analyzer must get its own analyzer type.
 */
using System.Collections.Generic;
using System.Linq;
using Autofac;
using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Specifications;
using Dratavo.Domain.IO;
using Dratavo.Domain.Platform;
using Dratavo.Domain.Projects.Files;
using Dratavo.Domain.Settings;
using Dratavo.Logging;
using Dratavo.Radium.Games.GameInstanceGameAdapters;
using Moq;
using Xunit;

namespace Dratavo.Tests.Games
{
    public class GamesModuleTests
    {
        [Fact]
        public void EveryGameOfTheGamesModuleHasItsOwnSpecificationsInTheDomainLookup()
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule<Dratavo.Plugin.App.GamesModule>();
            builder.RegisterModule<Dratavo.Plugin.App.DomainModule>();
            builder.RegisterInstance(GameFolder.Logger).As<ILogger>();
            builder.RegisterType<Dratavo.TechService.IO.FileSystemService>().As<IFileSystemService>();
            builder.RegisterInstance(GameFolder.Settings()).As<ISettingsRepository>();
            builder.RegisterInstance(new Mock<IPlatformResolver>().Object).As<IPlatformResolver>();
            builder.RegisterInstance(new Mock<IEnvironmentService>().Object).As<IEnvironmentService>();
            builder.RegisterInstance(new Mock<Dratavo.Common.Win.Reg.IRegistryService>().Object).As<Dratavo.Common.Win.Reg.IRegistryService>();
            builder.RegisterInstance(new Mock<Dratavo.Radium.Games.Instance.IGameInstanceRepository>().Object).As<Dratavo.Radium.Games.Instance.IGameInstanceRepository>();
            builder.RegisterInstance(new Mock<Dratavo.Domain.Projects.IProjectRepository>().Object).As<Dratavo.Domain.Projects.IProjectRepository>();
            builder.RegisterInstance(new Mock<IFileDownloadService>().Object).As<IFileDownloadService>();
            using var container = builder.Build();

            var adapters = container.Resolve<IEnumerable<IClonableGameInstanceGameAdapter>>().ToList();
            var concrete = container.Resolve<IEnumerable<IConcreteGameSpecificationsService>>().ToList();
            var lookup = container.Resolve<IGameSpecificationsService>();

            // Every game module and catalogue game is seen, by its adapter or its specifications;
            // one with no specifications of its own (Hytale) gets the default ones.
            var games = new[] { GameId.WorldOfWarcraft, GameId.StardewValley, GameId.Sims4, GameId.Palworld, GameId.Windrose,
                GameId.Subnautica2, GameId.Solarpunk, GameId.TheBloodOfDawnwalker, GameId.RSDragonwilds, GameId.Hytale };
            // Adapter game ids and specification game ids are merged, and `Unknown` is dropped
            // because it marks the default specifications.
            var seen = adapters.Select(a => (GameId)a.GameId).Concat(concrete.Select(s => s.GameId)).Where(g => g != GameId.Unknown);
            // Comparing the sorted distinct ids with the sorted list fails both when a listed game
            // is missing and when an extra one is registered.
            Assert.Equal(games.OrderBy(g => g), seen.Distinct().OrderBy(g => g));
            // `Single` also requires exactly one default registration.
            var fallback = concrete.Single(s => s.GameId == GameId.Unknown).GameSpecifications;
            foreach (var game in games)
            {
                var own = concrete.SingleOrDefault(s => s.GameId == game)?.GameSpecifications;
                // `Assert.Same` checks that the lookup returns the same object, not merely equal
                // specifications.
                Assert.Same(own ?? fallback, lookup.GetGameSpecifications(game));
            }
            // `Single` fails if there is no analyzer for this game or more than one.
            var analyzer = container.Resolve<IEnumerable<IGameModFileAnalyzer>>().Single(a => a.GameId == GameId.Sims4);
            Assert.IsType<Dratavo.Games.Sims4.ModFileAnalyzer>(analyzer);
        }
    }
}
