/*
 * Hands out one serial queue per game instance id. The queue is created with the injected factory
 * on first request and reused afterwards, so work for one instance can be run in order. String ids
 * are parsed as Guids first, and ids that do not parse are logged and rejected.
 */
using System;
using System.Collections.Concurrent;
using Dratavo.Common.Threading;
using static Dratavo.Common.Threading.SerialQueue;
using Dratavo.Logging;
using Dratavo.Radium.Games.Instance;
using ILogger = Dratavo.Logging.ILogger;

namespace Dratavo.TechService.Games.Instance
{
    internal class GameInstanceExecutionQueueRepository : IGameInstanceExecutionQueueRepository
    {
        private readonly ConcurrentDictionary<Guid, ISerialQueue> _keyValuePairs = new ConcurrentDictionary<Guid, ISerialQueue>();
        private readonly ILogger _logger;
        private readonly Factory _serialQueueFactory;

        public GameInstanceExecutionQueueRepository(ILogger logger, Factory serialQueueFactory)
        {
            _logger = logger;
            _serialQueueFactory = serialQueueFactory;
        }

        public ISerialQueue GetOrCreate(Guid id)
        {
            // Under a race GetOrAdd may call the factory more than once, but only one queue is
            // stored and every caller receives that stored queue.
            return _keyValuePairs.GetOrAdd(id, identifier => _serialQueueFactory());
        }

        public ISerialQueue GetOrCreate(string id)
        {
            // A string such as "abc" fails to parse and raises InvalidGameInstanceIdException.
            if (!Guid.TryParse(id, out var gameInstanceId))
            {
                _logger.Error($"Invalid game instance id {id}");
                throw new InvalidGameInstanceIdException(id);
            }
            return GetOrCreate(gameInstanceId);
        }
    }
}
