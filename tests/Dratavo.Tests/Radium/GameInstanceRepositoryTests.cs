/*
 * Builds a GameInstanceRepository over the shared GameFolder logger and settings and installs it,
 * with a mocked game repository, in the static BadServiceLocator. The test checks that
 * RegisterGameInstanceTypes returns the add-on and Minecraft instance types, then puts the
 * previous locator back.
 */
using System;
using System.Collections.Generic;
using Dratavo.Domain.Games;
using Dratavo.Games.Minecraft;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Core;
using Dratavo.Radium.Games;
using Dratavo.Domain.Games.Instance;
using Dratavo.Tests.Games;
using Moq;
using Xunit;

namespace Dratavo.Tests.Radium
{
    /// <summary>
    /// The game instance repository's registration of the instance types that the build holds.
    /// </summary>
    public class GameInstanceRepositoryTests
    {
        [Fact]
        public void TheAddonAndMinecraftInstanceTypesRegisterThoughSomeTypesOfTheBuildDoNotLoad()
        {
            var games = new Mock<IGameRepository>();
            // Game id 669 is the only id the mocked repository lists as a non-Minecraft add-on
            // game.
            games.SetupGet(g => g.NonMinecraftAddonGameIDs).Returns(new HashSet<int> { 669 });
            var repository = new GameInstanceRepository(GameFolder.Logger, new Lazy<IGameInstanceScanService>(() => null), GameFolder.Settings());
            var previous = BadServiceLocator.Instance;
            BadServiceLocator.SetInstance(new BadServiceLocator(null, null, games.Object, repository, null, null, null, null, null, null, null));
            try
            {
                // Only containment is checked, so the result may hold other types or lack types
                // the build could not load.
                var types = repository.RegisterGameInstanceTypes();

                Assert.Contains(typeof(AddonGameInstance), types);
                Assert.Contains(typeof(MinecraftGameInstance), types);
            }
            finally
            {
                BadServiceLocator.SetInstance(previous);
            }
        }
    }
}
