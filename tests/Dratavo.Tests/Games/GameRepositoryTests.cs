/*
 * Checks that a second forced refresh of `GameRepository` replaces the stored data of a game
 * already known from the first refresh. The mock server returns the same id with a new name, and
 * the real mappers module converts server games.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Dratavo.Model.Mapping;
using Dratavo.Server.Communication;
using Dratavo.TechService.Games;
using Dratavo.Tests.Services;
using Moq;
using Xunit;
using ServerGame = Dratavo.Server.Contract.Games.Game;

namespace Dratavo.Tests.Games
{
    public class GameRepositoryTests
    {
        [Fact]
        public async Task ARefreshAppliesTheServersChangesToAKnownGame()
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule<Dratavo.Plugin.Mappers.MappersModule>();
            using var container = builder.Build();
            var client = new Mock<IAddonServiceClient>();
            // Always returns the current time as the server's database timestamp.
            client.Setup(c => c.GetGameDatabaseTimestampAsync()).ReturnsAsync(DateTime.UtcNow);
            // The first call returns the old name and the second the new one, both under id 1.
            client.SetupSequence(c => c.GetGamesAsync())
                .ReturnsAsync(new[] { new ServerGame { Id = 1, Name = "Old name" } })
                .ReturnsAsync(new[] { new ServerGame { Id = 1, Name = "New name" } });
            var games = new GameRepository(new RecordingLogger(), container.Resolve<IModelMapper>(), client.Object, new Mock<ILocalGamesCache>().Object);

            // Both refreshes pass `true`, and the second one must update id 1 in place.
            await games.UpdateCacheAsync(true);
            await games.UpdateCacheAsync(true);

            Assert.True(games.TryGet(1, out var game));
            Assert.Equal("New name", game.Name);
        }
    }
}
