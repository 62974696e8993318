/*
 * Reads and saves a local game list; TrySave reports success as a bool.
 */
using System.Collections.Generic;
using Dratavo.Server.Contract.Games;

namespace Dratavo.TechService.Games {
	public interface ILocalGamesCache {
		IEnumerable<Game> Get();
		bool TrySave(IEnumerable<Game> GamesList);
	}
}
