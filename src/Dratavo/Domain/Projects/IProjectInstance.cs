/*
 * Minimal project view that exposes enabled and locked state as get and set method pairs, along
 * with its mod id, installed file and file paths.
 */
using Dratavo.Domain.Games;
using Dratavo.Domain.Projects.Files;
using System.Net.Http;

namespace Dratavo.Domain.Projects
{
    public interface IProjectInstance
    {
        bool GetIsEnabled();
        void SetIsEnabled(bool isEnabled);

        bool GetIsLocked();
        void SetIsLocked(bool isLocked);

        ProjectFile InstalledFile { get; }
        int ModID { get; }
        string[] FilePaths { get; }
        string InstalledFilePath { get; }
    }
}
