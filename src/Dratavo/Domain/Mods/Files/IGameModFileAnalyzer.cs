/*
 * Per-game analyzer that reads the mod file at a path, given its name, into ModMetadata.
 */
using Dratavo.Domain.Games;

namespace Dratavo.Domain.Mods.Files
{
    public interface IGameModFileAnalyzer : IGameSpecific
    {
        ModMetadata Analyze(string path, string name);
    }
}
