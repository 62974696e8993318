using Dratavo.Domain.Games;

namespace Dratavo.Domain.Projects.Files
{
    /// <summary>
    /// A game mod file analyzer/inspector.
    /// </summary>
    public interface IGameModFileAnalyzer : IGameSpecific
    {
        /// <summary>
        /// False when this analyzer cannot read mod tags.
        /// </summary>
        bool SupportsTags { get; }

        /// <summary>
        /// Reads the metadata of the mod file at the given path.
        /// </summary>
        ModMetadata Analyze(string path, string name);
    }
}
