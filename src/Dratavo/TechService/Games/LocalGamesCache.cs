/*
 * Stores the server's game list as JSON in gamesCache.json under RadiumApp.DataPath and reads it
 * back. TrySave creates the data folder if needed, overwrites the file, and logs any failure and
 * returns false. Get throws when the file is missing and lets read and parse errors reach the
 * caller, which is how GameRepository detects an unusable cache.
 */
using System.Collections.Generic;
using System.IO;
using Dratavo.Logging;
using Dratavo.Radium;
using Newtonsoft.Json;
using ILogger = Dratavo.Logging.ILogger;

namespace Dratavo.TechService.Games
{
    internal class LocalGamesCache : ILocalGamesCache
    {
        private readonly ILogger _logger;

        private readonly string kGamesCacheJsonName = "gamesCache.json";

        public LocalGamesCache(ILogger logger)
        {
            _logger = logger;
        }

        public IEnumerable<Server.Contract.Games.Game> Get()
        {
            var localGamesFilePath = Path.Combine(RadiumApp.DataPath, kGamesCacheJsonName);
           
            if (!File.Exists(localGamesFilePath))
            {
                // A missing cache is an error here, not an empty list.
                throw new FileNotFoundException(localGamesFilePath);
            }
                

            _logger.Info($"Loading games from local cache at {localGamesFilePath}");
            var json = File.ReadAllText(localGamesFilePath);
            // A file containing JSON null deserializes to null rather than an empty list.
            return JsonConvert.DeserializeObject<List<Server.Contract.Games.Game>>(json);
        }

        public bool TrySave(IEnumerable<Server.Contract.Games.Game> gamesList)
        {
            try
            {
                var localGamesFilePath = Path.Combine(RadiumApp.DataPath, kGamesCacheJsonName);
                if (!Directory.Exists(RadiumApp.DataPath))
                {
                    Directory.CreateDirectory(RadiumApp.DataPath);
                }
                
                _logger.Info($"Saving games to local cache at {localGamesFilePath}");
                var data = JsonConvert.SerializeObject(gamesList);
                // WriteAllText replaces any earlier cache contents entirely.
                File.WriteAllText(localGamesFilePath, data);

                return true;
            }
            catch (System.Exception ex)
            {
                _logger.Error(ex, "Failed saving games cache to file");

                return false;
            }
        }
    }
}
