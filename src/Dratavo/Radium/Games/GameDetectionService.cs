/*
 * Decides whether a folder holds a given game. Minecraft gets only a directory-existence check,
 * while other games are looked up in the repository and checked by a game-specific detector,
 * falling back to the game's own path rule.
 */
using System;
using System.IO;

using Dratavo.Logging;
using Dratavo.Domain.Games;
using Dratavo.Extensions;
using Dratavo.Domain.Games.Detection;

namespace Dratavo.Radium.Games
{
    class GameDetectionService : IGameDetectionService
    {
        private readonly ILogger _logger;
        private readonly IGameRepository _gameRepository;
        private readonly IGameDetectorFactory _gameDetectorFactory;

        public GameDetectionService(ILogger logger, IGameRepository gameRepository, IGameDetectorFactory gameDetectorFactory)
        {
            _logger = logger;
            _gameRepository = gameRepository;
            _gameDetectorFactory = gameDetectorFactory;
        }

        public bool IsDetectedInPath(int gameId, string path)
        {
            // For Minecraft any existing directory counts, so no repository lookup or detector is
            // used.
            if (gameId == (int)GameId.Minecraft)
            {
                // Do a quick and dirty check to see if the path is valid
                try
                {
                    return new DirectoryInfo(path).Exists;
                }
                catch (Exception ex)
                {
                    // DirectoryInfo throws on malformed or inaccessible paths; these are logged
                    // and reported as not detected.
                    _logger.Error(ex);
                    return false;
                }
            }
            else
            {
                var game = _gameRepository.Get(gameId);
                var detector = _gameDetectorFactory.Create((GameId)game.Id);
                
                // The factory may return no detector, and a detector may return no result; either
                // case falls through to IsValidGamePath.
                var detectionResult = detector?.DetectByPath(path);
                if (detectionResult != null)
                    return detectionResult.IsDetected;

                return game.IsValidGamePath(path);
            }
        }
    }
}
