/*
 * Routes delta-diff pack, unpack and extension lookups to the packager registered for the given
 * GameId. Packagers are indexed once at construction. A game with no registered packager makes
 * each method return null instead of throwing, so callers must check the result.
 */
using System.Collections.Generic;
using System.Linq;
using Dratavo.Domain.Games;
using Dratavo.Domain.Operation;
using Dratavo.Domain.IO;

namespace Dratavo.TechService.IO;

public class DeltaDiffPackager : IDeltaDiffPackager
{
    private readonly Dictionary<GameId, IConcreteDeltaDiffPackager> _concreteDeltaDiffPackagers;
    
    public DeltaDiffPackager(IEnumerable<IConcreteDeltaDiffPackager> concreteDeltaDiffPackagers)
    {
        // ToDictionary throws ArgumentException if two injected packagers report the same GameId,
        // so at most one packager may exist per game.
        _concreteDeltaDiffPackagers = concreteDeltaDiffPackagers.ToDictionary(item => item.GameId);
    }

    public string Unpack(GameId gameId, string patchTargetFile)
    {
        if (!_concreteDeltaDiffPackagers.TryGetValue(gameId, out var packager))
        {
            return null;
        }

        return packager.Unpack(patchTargetFile);
    }

    public string Pack(GameId gameId, string inputDir, string outputFile, IOperationContext operationContext)
    {
        if (!_concreteDeltaDiffPackagers.TryGetValue(gameId, out var packager))
        {
            return null;
        }

        return packager.Pack(inputDir, outputFile, operationContext);
    }

    public string GetPackagerExtension(GameId gameId)
    {
        if (!_concreteDeltaDiffPackagers.TryGetValue(gameId, out var packager))
        {
            return null;

        }
        return packager.PackagerExtension;
    }
}
