/*
 * Launches Minecraft Dungeons the same way as the default launcher, but first syncs the instance's
 * mods into the ~mods folder under Dungeons\Content\Paks in the install path.
 */
using System.IO;
using Dratavo.Domain.Games;
using Dratavo.Domain.Platform;
using Dratavo.Domain.Projects;
using Dratavo.Radium.Games.Adapters.Default;
using Dratavo.Radium.Games.Instance;

namespace Dratavo.Radium.Games.Adapters.MinecraftDungeons
{
    internal class MinecraftDungeonsGameLauncher : DefaultGameLauncher
    {
        private readonly IGameModSyncService _gameModService;
        public override GameId GameId => GameId.MinecraftDungeons;

        public MinecraftDungeonsGameLauncher(IGameInstanceRepository gameInstanceRepository,
            IPlatformResolver platformResolver,
            IGameModSyncService gameModService) : base(gameInstanceRepository, platformResolver) {
            _gameModService = gameModService;
        }

        public override bool Launch(string gameInstanceId) {
            var gameInstance = _gameInstanceRepository.Get(gameInstanceId);
            if (gameInstance == null) return false;
            
            // The sync runs before LaunchGame, so the folder is updated before the process starts.
            // Its outcome doesn't stop the launch unless it throws.
            _gameModService.SyncGameMods(gameInstanceId, Path.Combine(gameInstance.InstallPath, @"Dungeons\Content\Paks\~mods"), true);

            return LaunchGame(gameInstance);
        }
    }
}
